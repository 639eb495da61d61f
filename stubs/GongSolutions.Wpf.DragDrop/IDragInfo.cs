// Stands in for GongSolutions.Wpf.DragDrop.IDragInfo: the drag being started.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragInfo
    {
        /// <summary>
        /// The item under the mouse when the button went down.
        /// </summary>
        object SourceItem { get; }

        /// <summary>
        /// What is dragged; nothing is dragged while it is null.
        /// </summary>
        object Data { get; set; }

        DragDropEffects Effects { get; set; }
    }
}

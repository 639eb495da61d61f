// Stands in for GongSolutions.Wpf.DragDrop.DragInfo: the IDragInfo that DragDrop hands to a drag source.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    internal sealed class DragInfo : IDragInfo
    {
        public DragInfo(object sourceItem)
        {
            SourceItem = sourceItem;
        }

        public object SourceItem { get; }

        public object Data { get; set; }

        public DragDropEffects Effects { get; set; }
    }
}

// Stands in for GongSolutions.Wpf.DragDrop.IDropInfo: the data over a drop target.
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropInfo
    {
        /// <summary>
        /// The dragged IDragInfo.Data, or the IDataObject when the drag came from elsewhere.
        /// </summary>
        object Data { get; }

        DragDropEffects Effects { get; set; }

        /// <summary>
        /// An Adorner type with a (UIElement, DropInfo) constructor, shown over the target while
        /// the data is over it; null shows none.
        /// </summary>
        Type DropTargetAdorner { get; set; }
    }
}

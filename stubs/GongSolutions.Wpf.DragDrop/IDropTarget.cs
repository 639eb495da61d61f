// Stands in for GongSolutions.Wpf.DragDrop.IDropTarget: what an element marked DragDrop.IsDropTarget asks about a drop.
namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        /// <summary>
        /// Sets dropInfo.Effects (None refuses the data) and may name a DropTargetAdorner type.
        /// </summary>
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }
}

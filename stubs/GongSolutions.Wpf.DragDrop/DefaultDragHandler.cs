// Stands in for GongSolutions.Wpf.DragDrop.DefaultDragHandler: the drag source of an element marked DragDrop.IsDragSource without a DragHandler.
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public class DefaultDragHandler : IDragSource
    {
        /// <summary>
        /// The item under the mouse is dragged, to be copied or moved.
        /// </summary>
        public virtual void StartDrag(IDragInfo dragInfo)
        {
            dragInfo.Data = dragInfo.SourceItem;
            dragInfo.Effects = dragInfo.Data != null ? DragDropEffects.Copy | DragDropEffects.Move : DragDropEffects.None;
        }

        public virtual bool CanStartDrag(IDragInfo dragInfo) => true;

        public virtual void Dropped(IDropInfo dropInfo)
        {
        }

        public virtual void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo)
        {
        }

        public virtual void DragCancelled()
        {
        }

        public virtual bool TryCatchOccurredException(Exception exception) => false;
    }
}

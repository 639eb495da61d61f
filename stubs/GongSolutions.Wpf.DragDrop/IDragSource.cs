// Stands in for GongSolutions.Wpf.DragDrop.IDragSource: what an element marked DragDrop.IsDragSource asks about a drag.
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragSource
    {
        /// <summary>
        /// Sets dragInfo.Effects (and may set Data) once CanStartDrag has agreed.
        /// </summary>
        void StartDrag(IDragInfo dragInfo);

        /// <summary>
        /// False leaves the mouse move as it is; true starts the drag with dragInfo.Data.
        /// </summary>
        bool CanStartDrag(IDragInfo dragInfo);

        /// <summary>
        /// Called after the drop target has taken the data.
        /// </summary>
        void Dropped(IDropInfo dropInfo);

        void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo);

        void DragCancelled();

        /// <summary>
        /// True when the exception thrown by a handler call is dealt with; false lets it go on.
        /// </summary>
        bool TryCatchOccurredException(Exception exception);
    }
}

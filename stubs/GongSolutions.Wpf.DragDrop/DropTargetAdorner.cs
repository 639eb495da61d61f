// Stands in for GongSolutions.Wpf.DragDrop.DropTargetAdorner: the base of the adorners named by IDropInfo.DropTargetAdorner.
using System.Windows;
using System.Windows.Documents;

namespace GongSolutions.Wpf.DragDrop
{
    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement, DropInfo dropInfo)
            : base(adornedElement)
        {
            DropInfo = dropInfo;
        }

        public DropInfo DropInfo { get; }
    }
}

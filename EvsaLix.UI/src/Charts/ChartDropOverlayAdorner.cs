/*
 * Drag-and-drop overlay for charts that keeps the base overlay, adds four units of padding, and
 * shows the drop-to-chart resource text as its caption.
 */
using System.Windows;
using System.Windows.Controls;
using GongSolutions.Wpf.DragDrop;

namespace EvsaLix.UI.Charts
{
    public class ChartDropOverlayAdorner : DropOverlayAdorner
    {
        public ChartDropOverlayAdorner(UIElement adornedElement, DropInfo dropInfo) : base(adornedElement, dropInfo)
        {
        }

        protected override void CustomizeOverlay(Controls.DropOverlay dropOverlay)
        {
            base.CustomizeOverlay(dropOverlay);
            dropOverlay.Padding = new Thickness(4);
        }

        protected override string GetOverlayText()
        {
            return SPResource.DropToChart;
        }
    }
}

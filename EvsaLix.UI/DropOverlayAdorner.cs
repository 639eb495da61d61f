using System.Windows;
using System.Windows.Media;
using EvsaLix.UI.Controls;
using GongSolutions.Wpf.DragDrop;

namespace EvsaLix.UI
{
    /// <summary>
    /// A drop target adorner that covers the target with an overlay showing a hint text.
    /// </summary>
    public abstract class DropOverlayAdorner : DropTargetAdorner
    {
        private readonly DropOverlay _overlay;

        protected DropOverlayAdorner(UIElement adornedElement, DropInfo dropInfo)
            : base(adornedElement, dropInfo)
        {
            IsHitTestVisible = false;

            _overlay = new DropOverlay();
            CustomizeOverlay(_overlay);
            AddVisualChild(_overlay);
        }

        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// Sets the overlay's text and look; an override may change them after calling the base.
        /// </summary>
        protected virtual void CustomizeOverlay(DropOverlay dropOverlay)
        {
            dropOverlay.Text = GetOverlayText();
            dropOverlay.Padding = new Thickness(8);
        }

        protected abstract string GetOverlayText();

        protected override Visual GetVisualChild(int index) => _overlay;

        protected override Size MeasureOverride(Size constraint)
        {
            _overlay.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _overlay.Arrange(new Rect(AdornedElement.RenderSize));
            return finalSize;
        }
    }
}

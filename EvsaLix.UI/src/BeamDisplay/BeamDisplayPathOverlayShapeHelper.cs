/*
 * Places and sizes a path shape for a path overlay. It sets the fill from FillColor, divides the
 * size and the offset by the adjustment factor, and moves the shape when Location or Offset
 * changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvsaLix.UI.BeamDisplay
{
	class BeamDisplayPathOverlayShapeHelper: BeamDisplayOverlayShapeHelper<Path, BeamDisplayPathOverlay>
	{
		public BeamDisplayPathOverlayShapeHelper(Path shape, BeamDisplayPathOverlay overlay)
			: base(shape, overlay)
		{
			SetPathOverlayShapeFill();
			SetPathOverlayShapeTopLeft();
			SetPathWidthAndHeight();
		}

		protected override void UpdateStateForProperty(string changedProperty)
		{
			base.UpdateStateForProperty(changedProperty);

			switch (changedProperty)
			{
				case "Location":
				case "Offset":
					SetPathOverlayShapeTopLeft();
					break;
				case "FillColor":
					SetPathOverlayShapeFill();
					break;
			}
		}

		private Point GetPathOverlayTopLeft()
		{
			// Only the offset is divided by the factor; the location is not. For example, location
			// (10, 20), offset (4, -8) and factor 2 give a top-left of (12, 16).
			double offsetX = Overlay.Offset.X/AdjustmentFactor;
			double offsetY = Overlay.Offset.Y/AdjustmentFactor;

			return new Point(Overlay.Location.X + offsetX, Overlay.Location.Y + offsetY);
		}

		private void SetPathOverlayShapeFill()
		{
			Shape.Fill = new SolidColorBrush { Color = Overlay.FillColor };
		}

		private void SetPathWidthAndHeight()
		{
			Shape.Width = Overlay.Width/AdjustmentFactor;
			Shape.Height = Overlay.Height/AdjustmentFactor;
		}

		private void SetPathOverlayShapeTopLeft()
		{
			Point topLeft = GetPathOverlayTopLeft();
			Canvas.SetLeft(Shape, topLeft.X);
			Canvas.SetTop(Shape, topLeft.Y);
		}

		public override void UpdateAdjustmentFactor(double factor)
		{
			base.UpdateAdjustmentFactor(factor);
			// Size and position both depend on the factor, so both are applied again after the
			// base class updates the factor and the stroke thickness.
			SetPathWidthAndHeight();
			SetPathOverlayShapeTopLeft();
		}
	}
}

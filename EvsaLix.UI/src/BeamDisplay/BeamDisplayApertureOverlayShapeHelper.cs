/*
 * Keeps a WPF shape sized and placed on a canvas so that it matches an aperture overlay's width,
 * height and center. It does this once in the constructor and again each time the overlay reports
 * that one of those properties changed.
 */
using System.Windows.Controls;
using System.Windows.Shapes;

namespace EvsaLix.UI.BeamDisplay
{
	class BeamDisplayApertureOverlayShapeHelper: BeamDisplayOverlayShapeHelper<Shape, BeamDisplayApertureOverlay>
	{
		public BeamDisplayApertureOverlayShapeHelper(Shape shape, BeamDisplayApertureOverlay overlay)
			: base(shape, overlay)
		{
			SetApertureOverlayShapeHeight();
			SetApertureOverlayShapeWidth();
			SetApertureOverlayShapeCenter();
		}

		protected override void UpdateStateForProperty(string changedProperty)
		{
			base.UpdateStateForProperty(changedProperty);

			switch (changedProperty)
			{
				case "Center":
					SetApertureOverlayShapeCenter();
					break;
				case "Width":
					SetApertureOverlayShapeWidth();
					break;
				case "Height":
					SetApertureOverlayShapeHeight();
					break;
			}
		}

		private void SetApertureOverlayShapeCenter()
		{
			// The corner is the center minus half the size. For example, center (100, 50) with
			// width 40 and height 20 puts the corner at (80, 40).
			Canvas.SetLeft(Shape, Overlay.Center.X - Overlay.Width / 2);
			Canvas.SetTop(Shape, Overlay.Center.Y - Overlay.Height / 2);
		}

		private void SetApertureOverlayShapeHeight()
		{
			Shape.Height = Overlay.Height;
			// A size change also moves the corner, because the corner depends on the size. Without
			// this, the shape would grow from its old corner and drift off center.
			Canvas.SetTop(Shape, Overlay.Center.Y - Overlay.Height / 2);
		}

		private void SetApertureOverlayShapeWidth()
		{
			Shape.Width = Overlay.Width;
			Canvas.SetLeft(Shape, Overlay.Center.X - Overlay.Width / 2);
		}
	}
}

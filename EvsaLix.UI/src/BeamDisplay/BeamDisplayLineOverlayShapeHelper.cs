/*
 * Copies a line overlay's two endpoints onto a WPF Line, once at construction and again when
 * Point1 or Point2 changes. The base class handles stroke, visibility, tooltip and rotation.
 */
using System.Windows.Shapes;

namespace EvsaLix.UI.BeamDisplay
{
	class BeamDisplayLineOverlayShapeHelper: BeamDisplayOverlayShapeHelper<Line, BeamDisplayLineOverlay>
	{
		public BeamDisplayLineOverlayShapeHelper(Line shape, BeamDisplayLineOverlay overlay)
			: base(shape, overlay)
		{
			SetLineOverlayShapePoint1();
			SetLineOverlayShapePoint2();
		}

		protected override void UpdateStateForProperty(string changedProperty)
		{
			base.UpdateStateForProperty(changedProperty);

			// Any other property name does nothing here, after the base class has handled the
			// shared ones.
			switch (changedProperty)
			{
				case "Point1":
					SetLineOverlayShapePoint1();
					break;
				case "Point2":
					SetLineOverlayShapePoint2();
					break;
			}
		}

		private void SetLineOverlayShapePoint1()
		{
			Shape.X1 = Overlay.Point1.X;
			Shape.Y1 = Overlay.Point1.Y;
		}

		private void SetLineOverlayShapePoint2()
		{
			Shape.X2 = Overlay.Point2.X;
			Shape.Y2 = Overlay.Point2.Y;
		}
	}
}

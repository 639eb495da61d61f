/*
 * Copies a polyline overlay's points onto a WPF Polyline at construction and whenever Points
 * changes.
 */
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvsaLix.UI.BeamDisplay
{
	class BeamDisplayPolylineOverlayShapeHelper: BeamDisplayOverlayShapeHelper<Polyline, BeamDisplayPolylineOverlay>
	{
		public BeamDisplayPolylineOverlayShapeHelper(Polyline shape, BeamDisplayPolylineOverlay overlay)
			: base(shape, overlay)
		{
			SetPolylineOverlayShapePoints();
		}

		protected override void UpdateStateForProperty(string changedProperty)
		{
			base.UpdateStateForProperty(changedProperty);

			switch (changedProperty)
			{
				case nameof(Overlay.Points):
					SetPolylineOverlayShapePoints();
					break;
			}
		}

		private void SetPolylineOverlayShapePoints()
		{
			// A new collection is built from the overlay's points each time. Later edits to the
			// overlay's list reach the shape only through a Points change notification.
			Shape.Points = new PointCollection(Overlay.Points);
		}
	}
}

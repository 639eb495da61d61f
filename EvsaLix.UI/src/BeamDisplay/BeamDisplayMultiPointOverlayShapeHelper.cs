/*
 * Turns a multi-point overlay's points into path geometry and rebuilds it whenever the Points
 * property changes.
 */
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvsaLix.UI.BeamDisplay
{
	class BeamDisplayMultiPointOverlayShapeHelper: BeamDisplayOverlayShapeHelper<Path, BeamDisplayMultiPointOverlay>
	{
		public BeamDisplayMultiPointOverlayShapeHelper(Path shape, BeamDisplayMultiPointOverlay overlay)
			: base(shape, overlay)
		{
			SetMultipointOverlayShapeData();
		}

		protected override void UpdateStateForProperty(string changedProperty)
		{
			base.UpdateStateForProperty(changedProperty);

			switch (changedProperty)
			{
				case nameof(Overlay.Points):
					SetMultipointOverlayShapeData();
					break;
			}
		}

		private void SetMultipointOverlayShapeData()
		{
			StreamGeometry? streamGeometry = null;

			// When the points are null or empty, Data is set to null, so the shape draws nothing.
			if (!Overlay.Points.IsNullOrEmpty())
			{
				streamGeometry = new StreamGeometry();
				using StreamGeometryContext context = streamGeometry.Open();
				foreach (var point in Overlay.Points)
				{
					// Each point starts its own open figure and draws a zero-length line back to
					// itself. With the round caps set by the factory, each point shows as a dot.
					context.BeginFigure(point, false, false);
					context.LineTo(point, true, false);
				}
			}

			Shape.Data = streamGeometry;
		}
	}
}

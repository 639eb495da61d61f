/*
 * Picks the helper and shape for an overlay from the overlay's runtime type. The type checks run
 * in order, the first match wins, and an unmatched type throws ArgumentException. Each creator
 * configures a new WPF shape and passes it with the overlay to the matching helper, whose
 * constructor applies the overlay's current state.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvsaLix.UI.BeamDisplay
{
	static class BeamDisplayOverlayShapeHelperFactory
	{
		public static IBeamDisplayOverlayShapeHelper CreateOverlayHelper(BeamDisplayOverlay overlay)
		{
			if (overlay is BeamDisplayApertureOverlay apertureOverlay)
			{
				return CreateApertureOverlayShape(apertureOverlay);
			}

			if (overlay is BeamDisplayLineOverlay lineOverlay)
			{
				return CreateLineOverlayShapeHelper(lineOverlay);
			}

			if (overlay is BeamDisplayPolylineOverlay polylineOverlay)
			{
				return CreatePolylineOverlayShapeHelper(polylineOverlay);
			}

			if (overlay is BeamDisplayMultiPointOverlay multiPointOverlay)
			{
				return CreateMultiPointOverlayShapeHelper(multiPointOverlay);
			}

			if (overlay is BeamDisplayPathOverlay pathOverlay)
			{
				return CreatePathOverlayShape(pathOverlay);
			}

			throw new ArgumentException("The overlay is not supported.");
		}

		private static IBeamDisplayOverlayShapeHelper CreateApertureOverlayShape(BeamDisplayApertureOverlay apertureOverlay)
		{
			Shape shape;
			switch (apertureOverlay.Type)
			{
				case BeamDisplayApertureOverlayType.Ellipse:
					shape = new Ellipse();
					break;
				case BeamDisplayApertureOverlayType.Rectangle:
					shape = new Rectangle();
					break;
				default:
					// Aperture kinds other than Ellipse and Rectangle have no shape, so they are
					// rejected.
					throw new ArgumentOutOfRangeException(nameof(apertureOverlay));
			}

			return new BeamDisplayApertureOverlayShapeHelper(shape, apertureOverlay);
		}

		private static IBeamDisplayOverlayShapeHelper CreateLineOverlayShapeHelper(BeamDisplayLineOverlay overlay)
		{
			var shape = new Line();

			return new BeamDisplayLineOverlayShapeHelper(shape, overlay);
		}

		private static IBeamDisplayOverlayShapeHelper CreateMultiPointOverlayShapeHelper(BeamDisplayMultiPointOverlay overlay)
		{
			// Round caps are what make the zero-length segments drawn by the multi-point helper
			// visible as dots.
			var shape = new Path()
				        {
					        StrokeStartLineCap = PenLineCap.Round,
					        StrokeEndLineCap = PenLineCap.Round
				        };

			return new BeamDisplayMultiPointOverlayShapeHelper(shape, overlay);
		}

		private static IBeamDisplayOverlayShapeHelper CreatePathOverlayShape(BeamDisplayPathOverlay overlay)
		{
			var shape = new Path()
				        {
					        Stretch = Stretch.UniformToFill
				        };

			// The binding has a Source and no binding path, so Data takes the overlay's Path
			// object as it is when the binding is created. The path helper does not update Data
			// afterwards.
			BindingOperations.SetBinding(shape, Path.DataProperty, new Binding { Source = overlay.Path });

			return new BeamDisplayPathOverlayShapeHelper(shape, overlay);
		}

		private static IBeamDisplayOverlayShapeHelper CreatePolylineOverlayShapeHelper(BeamDisplayPolylineOverlay overlay)
		{
			var shape = new Polyline();

			return new BeamDisplayPolylineOverlayShapeHelper(shape, overlay);
		}
	}
}

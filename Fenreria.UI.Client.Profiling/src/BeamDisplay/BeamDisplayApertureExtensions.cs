/*
 * Maps a result-engine aperture shape to the overlay kind the beam display can draw, folding
 * circles into ellipses and squares into rectangles.
 */
using EvsaLix.UI.BeamDisplay;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.UI.Client.BeamDisplay
{
    public static class BeamDisplayApertureExtensions
    {
        public static BeamDisplayApertureOverlayType ToDisplayApertureType(this ApertureShape shape)
        {
            switch (shape)
            {
                case ApertureShape.Ellipse:
                case ApertureShape.Circle:
                    {
                        return BeamDisplayApertureOverlayType.Ellipse;
                    }

                case ApertureShape.Rectangle:
                case ApertureShape.Square:
                    {
                        return BeamDisplayApertureOverlayType.Rectangle;
                    }

                default:
                    // Any other value, such as an integer cast to ApertureShape with no named
                    // member, throws instead of falling back to an overlay.
                    throw new System.ArgumentOutOfRangeException(nameof(shape), shape, null);
            }
        }
    }
}

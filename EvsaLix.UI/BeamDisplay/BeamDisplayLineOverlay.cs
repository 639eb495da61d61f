/*
 * Keeps a line's two end points in fields whose setters go through the base class's SetProperty,
 * so moving either end notifies a bound display. The constructor sets the fields without
 * notifying.
 */
using System.Windows;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// A straight line from Point1 to Point2, in frame pixels.
    /// </summary>
    public class BeamDisplayLineOverlay : BeamDisplayOverlay
    {
        private Point _point1;
        private Point _point2;

        public BeamDisplayLineOverlay(BeamDisplayOverlayIdentifier identifier, Point point1, Point point2)
            : base(identifier)
        {
            _point1 = point1;
            _point2 = point2;
        }

        public Point Point1
        {
            get => _point1;
            set => SetProperty(ref _point1, value);
        }

        public Point Point2
        {
            get => _point2;
            set => SetProperty(ref _point2, value);
        }
    }
}

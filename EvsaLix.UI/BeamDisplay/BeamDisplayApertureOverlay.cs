/*
 * Keeps an aperture's centre, width and height in fields whose setters go through the base class's
 * SetProperty, so a display bound to the overlay redraws when any of them changes. Type is fixed
 * at construction, and MoveAndResize changes the shape in a single call.
 */
using System.Windows;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// An ellipse or rectangle of Width by Height centred on Center, in frame pixels.
    /// </summary>
    public class BeamDisplayApertureOverlay : BeamDisplayOverlay
    {
        private Point _center;
        private double _height;
        private double _width;

        public BeamDisplayApertureOverlay(BeamDisplayOverlayIdentifier identifier,
            BeamDisplayApertureOverlayType type,
            Point center,
            double width,
            double height)
            : base(identifier)
        {
            Type = type;
            // The constructor writes the fields directly, so the starting values raise no
            // PropertyChanged.
            _center = center;
            _width = width;
            _height = height;
        }

        public BeamDisplayApertureOverlayType Type { get; }

        public Point Center
        {
            get => _center;
            set => SetProperty(ref _center, value);
        }

        public double Width
        {
            get => _width;
            set => SetProperty(ref _width, value);
        }

        public double Height
        {
            get => _height;
            set => SetProperty(ref _height, value);
        }

        /// <summary>
        /// Each of the four setters notifies on its own and stays silent when its value is
        /// unchanged; wrap the call in SuspendChangeNotifications and ResumeChangeNotifications to
        /// have the changes raised together.
        /// </summary>
        public void MoveAndResize(Point center, double width, double height, double? rotation)
        {
            Center = center;
            Width = width;
            Height = height;
            Rotation = rotation;
        }
    }
}

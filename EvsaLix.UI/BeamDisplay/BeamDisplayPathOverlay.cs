using System.Windows;
using System.Windows.Media;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// A filled geometry, such as a marker, placed at Location (frame pixels) plus Offset; Offset,
    /// Width and Height are screen units, so the marker keeps its size when the display zooms.
    /// </summary>
    public class BeamDisplayPathOverlay : BeamDisplayOverlay
    {
        private Color _fillColor;
        private Point _location;
        private Point _offset;

        public BeamDisplayPathOverlay(BeamDisplayOverlayIdentifier identifier, Geometry path, double width, double height)
            : base(identifier)
        {
            Path = path;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The geometry is fixed when the overlay is made; the display binds to this instance.
        /// </summary>
        public Geometry Path { get; }

        public double Width { get; }

        public double Height { get; }

        public Point Location
        {
            get => _location;
            set => SetProperty(ref _location, value);
        }

        public Point Offset
        {
            get => _offset;
            set => SetProperty(ref _offset, value);
        }

        public Color FillColor
        {
            get => _fillColor;
            set => SetProperty(ref _fillColor, value);
        }
    }
}

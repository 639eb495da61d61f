using System.Windows.Media;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// One point of a carousel disc: its place in the beam's plane, the pixel value there and the
    /// colour it is drawn with.
    /// </summary>
    public readonly struct CarouselDiscVertex
    {
        public CarouselDiscVertex(double x, double y, double value, Color color)
        {
            X = x;
            Y = y;
            Value = value;
            Color = color;
        }

        public double X { get; }

        public double Y { get; }

        public double Value { get; }

        public Color Color { get; }
    }
}

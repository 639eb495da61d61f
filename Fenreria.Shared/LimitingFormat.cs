using System.Windows;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared
{
    /// <summary>
    /// A shape that limits a line collection: a rectangle or ellipse of the given size about the
    /// centre, turned by the angle (radians, counter-clockwise on screen), or a pair of scan lines
    /// through the centre at the angle.
    /// </summary>
    public class LimitingFormat : ILimitingFormat
    {
        public LimitingFormat(double width, double height, Point center, LimitingType type, LimitingShape shape, double angle)
        {
            Width = width;
            Height = height;
            Center = center;
            Type = type;
            Shape = shape;
            Angle = angle;
        }

        public double Width { get; }

        public double Height { get; }

        public Point Center { get; }

        public LimitingType Type { get; }

        public LimitingShape Shape { get; }

        public double Angle { get; }
    }
}

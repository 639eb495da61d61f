using System;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// The legacy orientation: the angle of the principal axis of the second moments about the
    /// centroid, taken over the pixels above the clip, in the convention of the ISO orientation.
    /// </summary>
    public class LegacyOrientation : IOrientationLegacyCalculation
    {
        public double Orientation(double centroidX, double centroidY, ILineCollection lines, long clip)
        {
            double sX2 = 0, sY2 = 0, sXY = 0;
            var data = lines.Data;
            foreach (var line in lines.Lines)
            {
                var y = (int)line.Start.Y;
                var dy = y - centroidY;
                for (var x = (int)line.Start.X; x <= (int)line.End.X; x++)
                {
                    var value = data[y * lines.FrameWidth + x];
                    if (value <= clip)
                        continue;

                    var dx = x - centroidX;
                    sX2 += dx * dx * value;
                    sY2 += dy * dy * value;
                    sXY += dx * dy * value;
                }
            }

            var theta = sX2 != sY2 ? Math.Atan(2 * sXY / (sX2 - sY2)) / 2.0 : Math.Sign(sXY) * Math.PI / 4.0;
            var angle = -theta;
            if (sY2 > sX2)
                angle += angle <= 0 ? Math.PI / 2.0 : -Math.PI / 2.0;

            return angle;
        }
    }
}

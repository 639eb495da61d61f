/*
 * Computes second moments of the pixel values about the centroid: the x², y² and xy terms, each
 * weighted by pixel value, summed over the lines and divided by the powerEnergyTotal result. Lines
 * are processed in parallel, with per-line partial sums merged under a lock. The centroid and the
 * total come from dependent results bound in InitializeDependentResults.
 */
using System.Threading.Tasks;
using Fenreria.Interfaces.ResultEngine;
using EvsaLix.Results;

namespace ResultsLib.Spatial
{
    public class SigmaOnAxis : Fenreria.ResultEngine.Calculation2D
    {
        public const string SIGMA_ON_AXIS = "SigmaOnAxis";

        private IResult sigmaX2;
        private IResult sigmaY2;
        private IResult sigmaXY;
        private IResult centroidX;
        private IResult centroidY;
        private IResult total;

        public SigmaOnAxis()
        {
            this.Name = SigmaOnAxis.SIGMA_ON_AXIS;
            this.DefaultGroup = "spatial";
            this.sigmaX2 = AddResult("SigmaX2_OnAxis", ResultType.IntegerPrecision);
            this.sigmaX2.Hide();
            this.sigmaY2 = AddResult("SigmaY2_OnAxis", ResultType.IntegerPrecision);
            this.sigmaY2.Hide();
            this.sigmaXY = AddResult("SigmaXY_OnAxis", ResultType.IntegerPrecision);
            this.sigmaXY.Hide();
        }

        public override void InitializeDependentResults()
        {
            this.centroidX = base.GetDependentResult("centroidX");
            this.centroidY = base.GetDependentResult("centroidY");
            this.total = base.GetDependentResult("powerEnergyTotal");
        }

        public override void Calculate()
        {
            double centroidXValue = centroidX.Value.Value;
            double centroidYValue = centroidY.Value.Value;

            double sX2 = 0.0;
            double sY2 = 0.0;
            double sXY = 0.0;
            var data = this._lines.Data;
            var frameWidth = this._lines.FrameWidth;
            Parallel.ForEach(_lines.Lines, line =>
                {
                    var start = line.Start;
                    var yD = (int)start.Y;
                    // The row offset and the squared y distance are the same for every pixel in a
                    // line, so they are computed once per line.
                    var yTD = yD * frameWidth;
                    var yDC = yD - centroidYValue;
                    var yDC2 = yDC*yDC;
                    var xEnd = (int)line.End.X + 1;
                    var xDTD = 0.0;
                    var yDTD = 0.0;
                    var xDyDTD = 0.0;

                    for (var x = (int) start.X; x < xEnd; x++)
                    {
                        var xD = (double) x;
                        var xDC = xD - centroidXValue;
                        var weight = (double)data[yTD + x];
                        xDTD += xDC*xDC*weight;
                        yDTD += yDC2 * weight;
                        xDyDTD += xDC * yDC * weight;
                    }
                    // Merging under the lock keeps two workers from updating the shared double
                    // sums at once; Interlocked.Add has no double overload.
                    lock (this)
                    {
                        sX2 += xDTD;
                        sY2 += yDTD;
                        sXY += xDyDTD;
                    }
                });

            // The integer precision type is the display's concern; the stored values keep their
            // fractional part.
            this.sigmaX2.Value = sX2 / this.total.Value;
            // Each sum is divided by the total. For example, one pixel of value 4 two columns
            // right of the centroid gives sX2 = 2·2·4 = 16, and with a total of 4 the result is 4.
            this.sigmaY2.Value = sY2 / this.total.Value;
            this.sigmaXY.Value = sXY / this.total.Value;
        }
    }
}

/*
 * Computes D4σ beam diameters along two axes, plus a combined diameter. On axis they come from
 * second moments supplied by other calculations; off axis the code sums the moments itself over
 * the frame's pixel lines. The IndicateOnAxis interface for this partition decides the mode. Each
 * axis change event swaps the dependent results held (the two on-axis moments, or the orientation
 * and centroid) and marks the calculation out of date. Calculate reads the same OnAxis flag to
 * choose a path, so it uses the dependents acquired by the latest event. Configure hides all three
 * results in Phosphor.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using EvsaLix.Application;
using EvsaLix.Results;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers.Result_Engine;


namespace ResultsLib.Spatial
{
    public class D4Sigma : Calculation2D, IApplicationConfigurable
    {
        private IResult d4Sigma;
        private IResult d4SigmaX;
        private IResult d4SigmaY;
        private IResult _sigmaX2_OnAxis;
        private IResult _sigmaY2_OnAxis;
        private IResult _orientation;
        private IResult _centroidX;
        private IResult _centroidY;
        private IIndicateOnAxis _axisIndicator;
        /// <summary>
        /// The router is created with the object, so its handler can be attached before it is
        /// registered.
        /// </summary>
        private AxisChangeRouter _axisChangeRouter = new AxisChangeRouter();

        public D4Sigma() : base()
        {

            Name = "d4Sigma";
            DefaultGroup = "spatial";

            d4Sigma = AddResult("d4Sigma", ResultType.Center );
            d4Sigma.ISO = true;
            d4Sigma.ISOReference = "11145 3.3.2";

            d4SigmaX = AddResult("d4Sigma_XM_", ResultType.Center);
            d4SigmaX.ISO = true;
            d4SigmaX.ISOReference = "11145 3.5.2";


            d4SigmaY = AddResult("d4Sigma_Ym_", ResultType.Center );
            d4SigmaY.ISO = true;
            d4SigmaY.ISOReference = "11145 3.5.2";
        }

        public void Configure(ApplicationTypes application)
        {
            if (application == ApplicationTypes.Phosphor) {
                d4Sigma.Hide();
                d4SigmaX.Hide();
                d4SigmaY.Hide();
            }
        }

        public override void InitializeDependentResults ()
        {
            _axisIndicator = _engine.GetInterfaceX(ResultEngineInterfaces.IndicateOnAxis.ToString() + "." + PartitionName) as IIndicateOnAxis;
            // The handler is attached before registration and refresh, so an event raised by
            // EventRefresh already reaches it and acquires a first set of dependents.
            _axisChangeRouter.AxisChange += _axisChangeRouter_AxisChange;
            // A false return from AddCallback means registration failed; it is turned into an
            // exception so setup stops.
            if (_axisIndicator.AddCallback(_axisChangeRouter) == false) {
                throw new InvalidOperationException(Name + " calculation failed to register for onAxis change events");
            }
            _axisIndicator.EventRefresh(_axisChangeRouter);
        }


        /// <summary>
        /// Each branch releases the other mode's dependents before acquiring its own. The null
        /// check on that set's first member skips the release when nothing is held yet, as on the
        /// first event. Clearing _upToDate afterwards marks the results stale, so they are
        /// recalculated with the new dependents.
        /// </summary>
        void _axisChangeRouter_AxisChange(bool b) {
            if (_axisIndicator.OnAxis == false) {
                if (_sigmaX2_OnAxis != null)
                {
                    ReleaseDependentResult(_sigmaX2_OnAxis);
                    ReleaseDependentResult(_sigmaY2_OnAxis);
                    _sigmaX2_OnAxis = null;
                    _sigmaY2_OnAxis = null;                    
                }

                _orientation = GetDependentResult("Orientation_DoesNotForceOffAxis");
                _centroidX = GetDependentResult("centroidX");
                _centroidY = GetDependentResult("centroidY");
            }
            else {
                if (_orientation != null) {
                    ReleaseDependentResult(_orientation);
                    ReleaseDependentResult(_centroidX);
                    ReleaseDependentResult(_centroidY);
                    _orientation = null;
                    _centroidX = null;
                    _centroidY = null;
                }

                _sigmaX2_OnAxis = GetDependentResult("SigmaX2_OnAxis");
                _sigmaY2_OnAxis = GetDependentResult("SigmaY2_OnAxis");
            }
            _upToDate = false;
        }


        public override void Dispose () {
            _axisIndicator.RemoveCallback(_axisChangeRouter);
            base.Dispose();
        }

        public override void Calculate() {
            if (_axisIndicator.OnAxis) {
                calculateOnAxis();
            }
            else {
                calculateOffAxis();
            }
        }

        void calculateOnAxis() {

            // we want to calculate d4x instead of d86
            // the math:
            // Isd4x =  4 * sqrt(StdDev^2(X) * Power)       See: http://en.wikipedia.org/wiki/D4sigma_width
            // or Isd4x = Is86 / sqrt(2 * pi)
         

            double sigma2X = (double)_sigmaX2_OnAxis.Value;
            // These casts need both on-axis moments to have values.
            double sigma2Y = (double)_sigmaY2_OnAxis.Value;
            // If either variance is not positive, all results are cleared instead of taking roots.
            // Example: sigma2X = 4 and sigma2Y = 9 give d4SigmaX = 8 and d4SigmaY = 12.
            if (sigma2X > 0.0 && sigma2Y > 0.0) {
                d4SigmaX.Value = 4 * Math.Sqrt(sigma2X);
                d4SigmaY.Value = 4 * Math.Sqrt(sigma2Y);
                // The combined value 2·sqrt(2(σx² + σy²)) equals sqrt((d4x² + d4y²)/2). With 8 and
                // 12 that is sqrt(104) ≈ 10.2, the same as 2·sqrt(26).
                d4Sigma.Value = 2 * Math.Sqrt(2 * (sigma2X + sigma2Y));
            }
            else {
                ClearResultValues();
            }
        }

        private void calculateOffAxis()
        {
            // Rotating by minus the orientation carries pixel offsets from the centroid into the
            // beam's own axes. The casts need orientation and both centroid coordinates to have
            // values.
            double angle = -(double)_orientation.Value;
            double Cosine = Math.Cos(angle);
            double Sine = Math.Sin(angle);
            double centX = (double)_centroidX.Value;
            double centY = (double)_centroidY.Value;

            long energyTotal = 0;
            double xTotal = 0;
            double yTotal = 0;

            int[] data = _lines.Data;
            int frameWidth = _lines.FrameWidth;

            // Each line is a run of pixels on row Start.Y, from Start.X to End.X inclusive. Lines
            // are processed in parallel into local sums.
            Parallel.ForEach(_lines.Lines, line => {
                Point p = line.Start;
                int y = (int)p.Y;

                double LYR = ((double)y - (double)centY) * Sine;
                double LXI = ((double)y - (double)centY) * Cosine;

                double LY = ((double)p.X - (double)centX) * Cosine;
                double LX = ((double)p.X - (double)centX) * Sine;

                // These are the rotated coordinates of the run's first pixel relative to the
                // centroid: x = dx·cos + dy·sin and yy = dy·cos − dx·sin. With angle 0 they reduce
                // to dx and dy.
                double x = LY + LYR;
                double yy = LXI - LX;

                double XI = 0;
                double YI = 0;
                long Energy = 0;

                int end = (int)line.End.X + 1;
                for (int index = (int)p.X; index < end; index++) {
                    // Data is row-major, with FrameWidth values per row.
                    int value = data[y * frameWidth + index];
                    XI += x * x * value;
                    YI += yy * yy * value;
                    Energy += value;

                    // Moving one pixel right raises dx by 1, so the rotated coordinates advance by
                    // +cos and −sin instead of being recomputed.
                    x += Cosine;
                    yy -= Sine;
                }

                // Iterations run on several threads, and += on the shared totals is not atomic, so
                // each line's partial sums are merged under the lock.
                lock (this) {
                    xTotal += XI;
                    yTotal += YI;
                    energyTotal += Energy;
                }
            });

            // Zero total energy, from no lines or all-zero pixels, clears the results instead of
            // dividing by zero. Otherwise each σ² is the energy-weighted mean of a squared rotated
            // coordinate.
            if (energyTotal > 0) {
                double sigmaX2 = xTotal / energyTotal;

                double sigmaY2 = yTotal / energyTotal;


                double d4sigmaXValue = 4 * Math.Sqrt(sigmaX2);
                double d4sigmaYValue = 4 * Math.Sqrt(sigmaY2);
                d4SigmaX.Value = d4sigmaXValue;
                d4SigmaY.Value = d4sigmaYValue;
                d4Sigma.Value = 2 * Math.Sqrt(2 * (sigmaX2 + sigmaY2));
            }
            else {
                ClearResultValues();
            }
        }
    }
}

/*
 * Finds the narrowest slit widths that pass 95.4% of a frame's total energy, working from arrays
 * of knife-edge totals along X and Y. InitializeDependentResults fetches the totals and the total
 * energy, then registers with an axis indicator. Axis-change events acquire or release an
 * orientation result and mark the calculation as stale. Calculate turns the orientation into a
 * sine or cosine scale for both widths; off axis it reports the larger width as X and the smaller
 * as Y. Configure hides both outputs for UVIR.
 */
using System;

using EvsaLix.Application;
using EvsaLix.Results;

using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;

namespace ResultsLib.Spatial
{
    public class SmallestSlit : Calculation, IApplicationConfigurable
    {
        #region Private Member Variables

        IIndicateOnAxis _axisIndicator;
        readonly AxisChangeRouter _axisChangeRouter = new AxisChangeRouter();

        readonly IResult _widthX;
        readonly IResult _widthY;

        IResult _total;
        IResult _knifeEdgeXTotals;
        IResult _knifeEdgeYTotals;
        IResult _orientation;

        #endregion
        /// <summary>
        /// Fraction of total energy the slit must contain.
        /// </summary>
        const double SMALLEST_SLIT_CLIP = 0.954;

        public SmallestSlit()
        {
            DefaultGroup = "spatial";

            _widthX = AddResult("smallestSlit954_XM_", ResultType.Float);
            _widthX.ISO = true;
            _widthX.ISOReference = "11145 3.5.1";

            _widthY = AddResult("smallestSlit954_Ym_", ResultType.Float);
            _widthY.ISO = true;
            _widthY.ISOReference = "11145 3.5.1";
        }

        public override void InitializeDependentResults()
        {
            _total = GetDependentResult("powerEnergyTotal");
            _knifeEdgeXTotals = GetDependentResult("KnifeEdgeTotals_X");
            _knifeEdgeYTotals = GetDependentResult("KnifeEdgeTotals_Y");

            // The indicator is looked up by the elliptical-analysis interface name joined with
            // this partition's name.
            _axisIndicator = (IIndicateOnAxis)_engine.GetInterfaceX(
                ResultEngineInterfaces.EllipticalAnalysis + "." + PartitionName);

            // The handler is attached before registering so that events raised from the indicator
            // reach this calculation.
            _axisChangeRouter.AxisChange += new Void_Bool(_axisChangeRouter_AxisChange);
            if (!_axisIndicator.AddCallback(_axisChangeRouter))
            {
                throw new InvalidOperationException(Name + " calculation failed to register for onAxis change events");
            }

            _axisIndicator.EventRefresh(_axisChangeRouter);
        }

        /// <summary>
        /// The argument is ignored; the current state is read from OnAxis instead. Off axis the
        /// orientation result is needed by Calculate, and on axis it is released and nulled. Either
        /// way _upToDate is cleared so the next Calculate recomputes.
        /// </summary>
        private void _axisChangeRouter_AxisChange(bool b)
        {
            if (!_axisIndicator.OnAxis)
            {
                _orientation = GetDependentResult("Orientation_DoesNotForceOffAxis");
            }
            else
            {
                if (_orientation != null)
                {
                    ReleaseDependentResult(_orientation);
                    _orientation = null;
                }
            }

            _upToDate = false;
        }

        public override void Dispose()
        {
            // Unregisters from the indicator before base disposal so no axis events reach this
            // object afterwards.
            _axisIndicator.RemoveCallback(_axisChangeRouter);
            base.Dispose();
        }

        public override void Calculate()
        {
            long[] knifeEdgeXTotals = (long[])_knifeEdgeXTotals.OValue;
            long[] knifeEdgeYTotals = (long[])_knifeEdgeYTotals.OValue;
            long totalEnergy = (long)_total.Value.Value;

            double theta;
            bool onAxis = _axisIndicator.OnAxis;
            if (onAxis)
            {
                theta = 0;
            }
            else
            {
                theta = (double)_orientation.Value.Value;
                // Negative angles are shifted by π/2, e.g. −0.3 rad becomes about 1.27 rad.
                if (theta < 0.0) theta += Math.PI / 2.0;
            }

            double tan_theta = Math.Tan(theta);

            double scale;
            // For angles in [0, π/2), tan > 1 means the angle is above π/4, so sine is used; at
            // 1.27 rad, tan ≈ 3.2 and scale = sin ≈ 0.955.
            if (tan_theta > 1.0)
            {
                scale = Math.Sin(theta);
            }
            else
            {
                scale = Math.Cos(theta);
            }

            // Energy the slit must contain, e.g. a total of 10000 gives clip 9540.
            long clip = (long)Math.Round((totalEnergy * SMALLEST_SLIT_CLIP));

            double cx = GetWidth(knifeEdgeXTotals, clip, totalEnergy) * scale;
            double cy = GetWidth(knifeEdgeYTotals, clip, totalEnergy) * scale;

            // Off axis the axes are ordered by size, so X always holds the larger width and Y the
            // smaller.
            _widthX.Value = onAxis
                ? cx
                : Math.Max(cx, cy);

            _widthY.Value = onAxis
                ? cy
                : Math.Min(cx, cy);
        }

        /// <summary>
        /// Try clp = 0.954 for clip level 95.4%
        /// </summary>
        private double GetWidth(long[] totals, long clip, long frameTotal)
        {
            // Starts at the array length, which no measured width can exceed, so any real
            // candidate replaces it.
            double minWidth = totals.Length;

            // cut is (frame total - clip total)
            long partialClipTotal = frameTotal - clip;

            // find the center
            int center = totals.Length;
            int leftIndex = -1;
            long leftTotal = 0;
            // Walks in from the left until the summed tail exceeds frameTotal − clip (460 for a
            // total of 10000), then takes one more bin; the right scan below does the same from
            // the end.
            while (leftIndex < center - 1 && leftTotal <= partialClipTotal)
            {
                leftIndex++;
                leftTotal += totals[leftIndex];
            }
            if (leftIndex < center - 1)
            {
                leftIndex++;
                leftTotal += totals[leftIndex];
            }

            int rightIndex = center;
            long rightTotal = 0;
            while (rightIndex > 0 && rightTotal <= partialClipTotal)
            {
                rightIndex--;
                rightTotal += totals[rightIndex];
            }
            if (rightIndex > 0)
            {
                rightIndex--;
                rightTotal += totals[rightIndex];
            }

            // expand the cut slit inward until we hit the center
            while (leftIndex >= rightIndex && leftIndex > 0)
            {
                leftTotal -= totals[leftIndex];
                leftIndex--;
            }

            // expand the cut slit outward until we hit the clipped edges
            while (leftIndex >= rightIndex && rightIndex < center - 1)
            {
                rightTotal -= totals[rightIndex];
                rightIndex++;
            }

            // Energy of the bins from leftIndex to rightIndex inclusive; the two endpoint bins are
            // added back because both running totals included them.
            long remainingTotal = frameTotal - leftTotal - rightTotal + totals[leftIndex] + totals[rightIndex];

            // now expand outward from the cut until we have the fraction of energy in
            // the two bounding points.
            int start = leftIndex;
            // Each pass widens the window one bin to the left, then extends end rightward until
            // the clip is reached. The loop stops at the first bin or once the span already cannot
            // beat minWidth.
            while (start > 0 && rightIndex - start < minWidth)
            {
                start--;
                remainingTotal += totals[start];
                long partialTotal = remainingTotal;

                int end = rightIndex;
                while (end < center - 1 && partialTotal < clip)
                {
                    end++;
                    partialTotal += totals[end];
                }

                // Width counts bins inclusively, so start 3 and end 14 give 12.
                double width = end - start + 1;
                if (partialTotal > clip)
                {
                    // interpolate between the left and right bounding total
                    // so find the width placed by the partial bound on
                    // the left
                    interpolateMinWidth(partialTotal - totals[start], clip, partialTotal, width, ref minWidth);

                    // and the the partial bound on the right
                    interpolateMinWidth(partialTotal - totals[end], clip, partialTotal, width, ref minWidth);
                }
                else if (partialTotal == clip && width < minWidth)
                {
                    minWidth = width;
                }
            }

            return minWidth;
        }

        private void interpolateMinWidth(long prevTotal, long clip, long total, double width, ref double minWidth)
        {
            if (prevTotal < clip)
            {
                // If dropping one bound bin falls below the clip, only part of that bin is needed.
                // For example, total 9600, clip 9540 and a bin of 200 give a cut of 60/200 = 0.3,
                // so a width of 12 becomes 11.7.
                double cut = (total - clip) / (double)(total - prevTotal);
                double partialWidth = width - cut;
                if (partialWidth < minWidth) minWidth = partialWidth;
            }
        }


        #region IApplicationConfigurable Members

        public void Configure(ApplicationTypes application)
        {
            // Both outputs are hidden when the application is UVIR.
            if (application == ApplicationTypes.UVIR)
            {
                _widthX.Hide();
                _widthY.Hide();
            }
        }

        #endregion
    }
}

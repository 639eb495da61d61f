using System;
using System.Windows;

using EvsaLix.Application;
using EvsaLix.Results;

using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;

namespace ResultsLib.PowerEnergy
{
    /// <summary>
    /// Calculates the peak, total and centroid of the whole detection rectangle.
    /// </summary>
    public class Peak : Calculation2D, IApplicationConfigurable
    {
        /// <summary>
        /// The peak pixel value of the whole detection rectangle.
        /// </summary>
        IResult _peak;

        /// <summary>
        /// The pixel coordinates of the peak pixel value of the whole detection rectangle.
        /// </summary>
        IResult _peakPosition;

        /// <summary>
        /// The peak pixel X coordinate of the whole detection rectangle, in meters relative to the left edge.
        /// </summary>
        IResult _peakX;

        /// <summary>
        /// The peak pixel Y coordinate of the whole detection rectangle, in meters relative to the top edge.
        /// </summary>
        IResult _peakY;

        /// <summary>
        /// Total of the whole detection rectangle.
        /// </summary>
        IResult _total;

        /// <summary>
        /// The minimum pixel value of the whole detection rectangle.
        /// </summary>
        IResult _min;

        /// <summary>
        /// The target point of the beam, ie the distribution centroid.
        /// </summary>
        IResult _centroidPosition;

        /// <summary>
        /// The centroid pixel X coordinate of the whole detection rectangle.
        /// </summary>
        IResult _centroidX;

        /// <summary>
        /// The centroid pixel Y coordinate of the whole detection rectangle.
        /// </summary>
        IResult _centroidY;

        /// <summary>
        /// X value half a pixel less than the frame width.
        /// </summary>
        double _maxXVal;

        /// <summary>
        /// Y value half a pixel less than the frame height.
        /// </summary>
        double _maxYVal;

        /// <summary>
        /// Whether the centroid calculation applies a 13.5% clip to the data
        /// (set for industrial applications).
        /// </summary>
        bool _applyClipToCentroid;

        /// <summary>
        /// Initializes a new instance of the <see cref="Peak"/> class.
        /// </summary>
        public Peak()
        {
            Name = "powerEnergyPeak";
            DefaultGroup = "spatial";

            this._total = AddResult("powerEnergyTotal", ResultType.Int32);
            this._total.Hide();

            this._peak = AddResult("powerEnergyPeak", ResultType.Int32);
            this._peak.Hide();

            this._peakPosition = AddResult("PeakPositionPoint", ResultType.IPoint);
            this._peakPosition.Hide();

            this._peakX = AddResult("peakLocX", ResultType.dX);
            this._peakX.ISO = true;
            this._peakX.ISOReference = "13694 3.1.6";

            this._peakY = AddResult("peakLocY", ResultType.dY);
            this._peakY.ISO = true;
            this._peakY.ISOReference = "13694 3.1.6";

            this._min = AddResult("powerEnergyMin", ResultType.Int32);
            this._min.Hide();

            this._centroidPosition = AddResult("CentroidPositionPoint", ResultType.IPoint);
            this._centroidPosition.Hide();

            _centroidX = AddResult("centroidX", ResultType.dX);
            _centroidX.ISO = true;
            _centroidX.ISOReference = "13694 3.2.3";

            _centroidY = AddResult("centroidY", ResultType.dY);
            _centroidY.ISO = true;
            _centroidY.ISOReference = "13694 3.2.3";
        }

        /// <summary>
        /// Receive data frame from detection system.
        /// </summary>
        /// <param name="frame">Current data frame</param>
        /// <param name="lines">List of results lines.</param>
        public override void ReceiveData(IFrame frame, ILineCollection lines)
        {
            base.ReceiveData(frame, lines);

            // Stored per frame so the centroid bounds test follows the size of the current frame.
            _maxXVal = frame.Width - 0.5d;
            _maxYVal = frame.Height - 0.5d;
        }

        /// <summary>
        /// Performs invalidated calculations.
        /// </summary>
        public override void Calculate()
        {
            long totalCounts = 0;
            long totalX = 0;
            long totalY = 0;
            // Seeded with int.MinValue and int.MaxValue so the first pixel replaces both; if no
            // line holds any pixel, min stays above max and marks an empty frame.
            long maxValue = int.MinValue;
            long minValue = int.MaxValue;
            var peakLoc = new System.Windows.Point();

            var pData = _lines.Data;
            var width = _lines.FrameWidth;

            // Lines are summed in parallel; each task keeps its own sums and merges them once
            // under the lock, so the shared totals and peak are never written without it.
            System.Threading.Tasks.Parallel.ForEach(_lines.Lines, (line) =>
            {
                long lineTotal = 0;
                long xBuf = 0;
                long yBuf = 0;
                long lineMaxValue = int.MinValue;
                long lineMinValue = int.MaxValue;
                int lineMaxX = 0;
                int lineMaxY = 0;

                // Calculate invariants
                var lineX = (int)line.Start.X;
                var lineY = (int)line.Start.Y;
                // End.X is inclusive, so one is added to get an exclusive loop bound; a line from
                // X 3 to X 5 reads three pixels.
                var endX = (int)line.End.X + 1;

                // Calculate offset to start of line data
                var nOffset = lineY * width + lineX;

                for (var xDat = lineX; xDat < endX; xDat ++, nOffset ++)
                {
                    int nData = pData[nOffset];

                    lineTotal += nData;
                    // Cast to long before multiplying so the coordinate-weighted sums hold large
                    // frames of high counts without overflowing int.
                    xBuf += (long)xDat * nData;
                    yBuf += (long)lineY * nData;

                    // Strict greater-than keeps the first maximum within a line, but across lines
                    // the one that wins depends on task order, so with equal peaks the reported
                    // position may vary between runs.
                    if (nData > lineMaxValue)
                    {
                        lineMaxValue = nData;
                        lineMaxX = xDat;
                        lineMaxY = lineY;
                    }
                    if (nData < lineMinValue)
                    {
                        lineMinValue = nData;
                    }
                }

                // Locking on this serialises the merge across all tasks of this instance.
                lock (this)
                {
                    totalCounts += lineTotal;
                    totalX += xBuf;
                    totalY += yBuf;

                    if (lineMaxValue > maxValue)
                    {
                        peakLoc.X = lineMaxX;
                        peakLoc.Y = lineMaxY;
                        maxValue = lineMaxValue;
                    }
                    if (lineMinValue < minValue)
                    {
                        minValue = lineMinValue;
                    }
                }
            });

            // Only true when no pixel was read, so peak, position and min are cleared rather than
            // left at their seed values.
            if (minValue > maxValue)
            {
                _peak.Value = null;
                _peakPosition.OValue = null;
                _peakX.Value = null;
                _peakY.Value = null;
                _min.Value = null;
            }
            else
            {
                _peak.Value = maxValue;
                _peakPosition.OValue = peakLoc;
                _peakX.Value = peakLoc.X;
                _peakY.Value = peakLoc.Y;
                _min.Value = minValue;
            }

            // The total is always the unclipped sum, set before the clip pass below resets
            // totalCounts.
            _total.Value = totalCounts;

            // Apply 13.5% to remove noise that would skew the calculation
            if (_applyClipToCentroid)
            {
                // Threshold is 13.5% of the peak plus one, and only pixels strictly above it
                // count: a peak of 1000 gives a clip of 136, so pixels of 137 and up are kept.
                var clip = (long)(0.135 * maxValue) + 1;
                // The centroid sums are rebuilt from the clipped pixels only; the peak, min and
                // total already reported are untouched.
                totalCounts = 0;
                totalX = 0;
                totalY = 0;

                System.Threading.Tasks.Parallel.ForEach(_lines.Lines, (line) =>
                {
                    long lineTotal = 0;
                    long xBuf = 0;
                    long yBuf = 0;

                    // Calculate invariants
                    var lineX = (int)line.Start.X;
                    var lineY = (int)line.Start.Y;
                    var endX = (int)line.End.X + 1;

                    // Calculate offset to start of line data
                    lineX = (int)line.Start.X;
                    var nOffset = lineY * width + lineX;

                    for (; lineX < endX; lineX ++, nOffset ++)
                    {
                        int nData = pData[nOffset];

                        // Add data point to centroid calculation if the point is greater than the trunc value.
                        if (nData > clip)
                        {
                            lineTotal += nData;
                            xBuf += (long)lineX * nData;
                            yBuf += (long)lineY * nData;
                        }
                    }

                    lock (this)
                    {
                        totalCounts += lineTotal;
                        totalX += xBuf;
                        totalY += yBuf;
                    }
                });
            }

            // A zero or negative total would make the centroid undefined, so it is cleared instead
            // of dividing.
            if (totalCounts > 0)
            {
                // Take the total scalar of each pixel and divide it by the total energy to
                // obtain the center of Gravity of the beam.
                var fX = (double)totalX / totalCounts;
                var fY = (double)totalY / totalCounts;

                // A centroid outside the frame, from 0 up to half a pixel short of the width and
                // height, is treated as invalid and cleared.
                if ((fX >= 0) && (fY >= 0) && (fX < _maxXVal) && (fY < _maxYVal))
                {
                    _centroidPosition.OValue = new Point(fX, fY);

                    _centroidX.Value = fX;
                    _centroidY.Value = fY;
                }
                else
                {
                    _centroidPosition.OValue = null;
                    _centroidX.Value = null;
                    _centroidY.Value = null;
                }
            }
            else
            {
                _centroidPosition.OValue = null;
                _centroidX.Value = null;
                _centroidY.Value = null;
            }
        }

        /// <summary>
        /// Only the industrial application changes anything: the centroid loses its ISO flag, peak
        /// X and Y are hidden, and the 13.5% clip is turned on.
        /// </summary>
        public void Configure(ApplicationTypes application)
        {
            switch (application)
            {
                case ApplicationTypes.Industrial:
                    _centroidX.ISO = false;
                    _centroidY.ISO = false;
                    this._peakX.Hide();
                    this._peakY.Hide();
                    _applyClipToCentroid = true;
                    break;
                default:
                    break;
            }
        }
    }
}

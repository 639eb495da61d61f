/*
 * Derives beam-size results from the pixels at or above a clip level, which it reads from the
 * PercentTotalClip dependent result. Calculate measures two widths along scan lines through the
 * centroid at the beam's folded orientation angle. It also gives an equal-area circle diameter
 * from the number of pixels above clip, and the value-weighted centre of those pixels. An
 * axis-change router is registered in InitializeDependentResults and removed in Dispose; it holds
 * the Orientation dependency only while the indicator reports off-axis, so Calculate reads an
 * angle only in that state. ReceiveData must run before Calculate, because Calculate builds its
 * scan lines from the stored frame.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvsaLix.Application;
using EvsaLix.Results;

using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Settings;
using Fenreria.Shared;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;

namespace ResultsLib.Spatial
{
    public class PercentTotal : Fenreria.ResultEngine.Calculation2D, IApplicationConfigurable
    {
        /// <summary>
        /// Last frame passed to ReceiveData; Calculate builds the limiting collection from it and
        /// attaches its pixel data.
        /// </summary>
        private IFrame _currentFrame;
        private readonly AxisChangeRouter _axisChangeRouter = new AxisChangeRouter();
        /// <summary>
        /// Engine interface looked up by this partition's name; its OnAxis flag chooses between a
        /// zero angle and the Orientation result.
        /// </summary>
        private IIndicateOnAxis _axisIndicator;
        private IResult _centroidX; 
        private IResult _centroidY;
        /// <summary>
        /// Non-null only while off-axis; the axis-change handler acquires and releases it.
        /// </summary>
        private IResult _orientation;
        private IResult _percentTotalClip;

        private readonly IResult _widthX;
        private readonly IResult _widthY;
        private readonly IResult _widthD;
        private readonly IResult _centerX;
        private readonly IResult _centerY;

        public PercentTotal()
        {
            DefaultGroup = "spatial";
            _widthX = AddResult("percentOfTotal_XM_", ResultType.DoublePrecision);
            _widthY = AddResult("percentOfTotal_Ym_", ResultType.DoublePrecision);
            _widthD = AddResult("percentOfTotal", ResultType.DoublePrecision);
            _centerX = AddResult("percentOfTotal_CX_", ResultType.DoublePrecision);
            _centerX.Hide();
            _centerY = AddResult("percentOfTotal_CY_", ResultType.DoublePrecision);
            _centerY.Hide();
            // The handler is wired here, before InitializeDependentResults registers the router
            // with the indicator.
            _axisChangeRouter.AxisChange += _axisChangeRouter_AxisChange;
        }
        
        public override void InitializeDependentResults()
        {
            _centroidX = GetDependentResult("centroidX");
            _centroidY = GetDependentResult("centroidY");
            _percentTotalClip = GetDependentResult("PercentTotalClip");
            this._axisIndicator = (IIndicateOnAxis)((ISupportGetInterfaceX)_engine).GetInterfaceX(ResultEngineInterfaces.OnAxisIndicator.ToString() + "." + this.PartitionName);
            // A failed registration throws, because the handler that sets _orientation is driven
            // through this router.
            if (!(((ISupportServerChange)_axisIndicator).AddCallback(this._axisChangeRouter)))
                throw new InvalidOperationException(this.Name + " calculation failed to register for onAxis change events");
            ((ISupportServerChange)this._axisIndicator).EventRefresh(this._axisChangeRouter);
        }

        public override void Dispose()
        {
            ((ISupportServerChange)_axisIndicator).RemoveCallback(this._axisChangeRouter);
            base.Dispose();
        }
        /// <summary>
        /// The bool argument is unused and the state comes from the indicator's OnAxis. Off-axis
        /// the handler acquires the orientation result; on-axis it releases any held one and nulls
        /// the field. Either way it clears _upToDate.
        /// </summary>
        void _axisChangeRouter_AxisChange(bool b)
        {
            if (!this._axisIndicator.OnAxis)
            {
                this._orientation = this.GetDependentResult("Orientation_DoesNotForceOffAxis");
            }
            else
            {
                if (null != this._orientation)
                {
                    this.ReleaseDependentResult(this._orientation);
                    this._orientation = null;
                }
            }
            _upToDate = false;
        }

        public override void ReceiveData(IFrame frame, Fenreria.Interfaces.ResultEngine.ILineCollection lines)
        {
            base.ReceiveData(frame, lines);
            // Kept for Calculate, which needs the frame for the limiting collection and its data.
            _currentFrame = frame;
        }

        public override void Calculate()
        {
            var onAxis = this._axisIndicator.OnAxis;
            // On-axis, the orientation is never read. Off-axis, this dereferences _orientation,
            // which the axis handler must already have set.
            var angle = onAxis ? 0 : this._orientation.Value.Value;
            
            // Because getting the orientation can be costly, it is 
            // first checked to see if it is needed. 
            // For our initial intention, let's assume that the "large"
            // stuff will be missing, which can be found 45 degrees either
            // way, and all we are trying to do is count pixels.
            if (!onAxis)
            {
                const double min = Math.PI / 4;      //45 degrees
                const double max = Math.PI / 2;
                // Folds the angle into the range −π/4 to π/4 by quarter turns. For example, 1.2
                // rad becomes 1.2 − 1.5708 = −0.371, and −2.0 becomes −2.0 + 1.5708 = −0.429.
                while (angle > min)
                {
                    angle -= max;
                }
                while (angle < -min)
                {
                    angle += max;
                }
            }

            var centroidX = this._centroidX.Value.Value;
            var centroidY = this._centroidY.Value.Value;
            var clipValue = this._percentTotalClip.Value.Value;
            // Limiting region centred on the centroid and rotated by the folded angle, built with
            // zero sizes, the FiftyFive type and the Custom_55 shape.
            var limitingFormat = new LimitingFormat(0, 0,
                new System.Windows.Point(centroidX, centroidY), 
                LimitingType.FiftyFive, 
                LimitingShape.Custom_55, 
                angle);
            // The limiting lines are combined with the calculation's own lines through
            // LineCollection's + operator. The frame's data is then attached so the scan lines can
            // read pixel values.
            var limitingCollection = new Fenreria.Shared.LineCollection(_currentFrame, limitingFormat) + (Fenreria.Shared.LineCollection)_lines;
            limitingCollection.Data = _currentFrame.Data;
            limitingCollection.Direction = Fenreria.Interfaces.ResultEngine.Orientation.Vertical;
            double? xWidth = null;
            // Counts above-clip pixels on the first line for each direction and divides the count
            // by cos(angle); for example, 20 pixels at 0.3 rad give 20 / 0.9553 = 20.94. On-axis
            // the angle is zero, so the count stands. A collection with no lines leaves the width
            // null.
            if (limitingCollection.LineCount > 0)
                xWidth = countPixels((IScanLine)limitingCollection.Lines[0], clipValue) / Math.Cos(angle);
            limitingCollection.Direction = Fenreria.Interfaces.ResultEngine.Orientation.Horizontal;
            double? yWidth = null;
            if (limitingCollection.LineCount > 0)
                yWidth = countPixels((IScanLine)limitingCollection.Lines[0], clipValue) / Math.Cos(angle);
            // On-axis, X keeps the vertical-direction width and Y the horizontal one. Off-axis, X
            // gets the larger and Y the smaller, unless either is null, in which case each keeps
            // its own value.
            _widthX.Value = onAxis || yWidth == null || xWidth == null ? xWidth : Math.Max(xWidth.Value, yWidth.Value);
            _widthY.Value = onAxis || yWidth == null || xWidth == null ? yWidth : Math.Min(xWidth.Value, yWidth.Value);

            long totalArea = 0;
            double totalCounts = 0;
            double totalX = 0;
            double totalY = 0;

            var data = this._lines.Data;
            var frameWidth = this._lines.FrameWidth;
            // Lines are summed in parallel. Each worker builds its partial sums locally and merges
            // them under the lock, so the shared totals are written by one thread at a time.
            Parallel.ForEach(_lines.Lines, line =>
            {
                var lineArea = 0L;
                var lineTotalCounts = 0d;
                var lineX = 0d;
                var lineY = 0d;
                var start = line.Start;
                var y = (int)start.Y;
                var frameWidthTimesY = y * frameWidth;
                var xEnd = (int)line.End.X + 1;
                for (var x = (int)start.X; x < xEnd; x++)
                {
                    // The pixel index is row × frameWidth + column; End.X is inclusive, hence xEnd
                    // = End.X + 1.
                    var origPixelValue = data[frameWidthTimesY + x];
                    // Only pixels at or above clip add to the area and the value-weighted
                    // position; the weights are the raw pixel values.
                    if (origPixelValue >= clipValue)
                    {
                        lineArea++;
                        var counts = (double)origPixelValue;
                        lineX += counts * x;
                        lineY += counts * y;
                        lineTotalCounts += counts;
                    }
                }

                lock (this)
                {
                    totalArea += lineArea;
                    totalX += lineX;
                    totalY += lineY;
                    totalCounts += lineTotalCounts;
                }
            });

            var areaXFour = totalArea * 4;
            var pi = Math.PI;
            // Diameter of a circle with the same area, √(4A/π); for example, 100 pixels give
            // √(400/π) ≈ 11.28.
            var widthD = Math.Sqrt(areaXFour / pi);
            this._widthD.Value = widthD;
            // Value-weighted centre. If no pixel is at or above clip, both sums are zero and the
            // division gives NaN.
            this._centerX.Value = totalX / totalCounts;
            this._centerY.Value = totalY / totalCounts;   
        }

        /// <summary>
        /// Reads Count values from the scan line, advancing after each one, and counts those at or
        /// above clip.
        /// </summary>
        private int countPixels(IScanLine line, double clipValue)
        {
            var result = 0;
            var count = line.Count;
            for (var i = 0; i < count; i++)
            {
                if (line.GetValueAndAdvance() >= clipValue)
                    result++;
            }
            return result;
        }

        #region IApplicationConfigurable Members

        public void Configure(ApplicationTypes application)
        {
            // For Beam_CCD the three width results are hidden; the constructor hides the centre
            // results for every application.
            if (application == ApplicationTypes.Beam_CCD)
            {
		       this._widthX.Hide();
		       this._widthY.Hide();
		       this._widthD.Hide();

            }

        }

        #endregion
    }
}

/*
 * Measures beam widths at a percent-of-peak clip level. The X and Y widths count pixels at or
 * above the clip along two lines around the centroid. When the partition is off axis, those lines
 * are rotated to the beam orientation, the counts are scaled by 1/cos of the angle, and the larger
 * count becomes X. The diameter width comes from the count of pixels at or above the clip over
 * every line in _lines, taken as the diameter of a circle with that area. The orientation result
 * is held only while off axis; the axis-change handler acquires and releases it.
 */
using System;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using EvsaLix.Results;
using Fenreria.ResultEngine;
using System.Collections.Concurrent;
using Fenreria.Shared;
using Fenreria.Shared.Routers.Result_Engine;
using Fenreria.TreePattern.Interfaces;
using System.Threading.Tasks;

namespace ResultsLib.Spatial
{
    public class PercentPeak : Calculation2D
    {
        private IFrame _currentFrame;

        /// <summary>
        /// Looked up per partition and registered with the axis router; Calculate reads OnAxis from
        /// it on each run.
        /// </summary>
        private IIndicateOnAxis _axisIndicator;

        private IResult _centroidX;
        private IResult _centroidY;
        /// <summary>
        /// Held only while off axis; on axis it is null and the angle is taken as 0.
        /// </summary>
        private IResult _orientation;       
        private IResult _percentPeakClip;
        
        private readonly IResult _widthX;
        private readonly IResult _widthY;
        private readonly IResult _widthD;

        private readonly AxisChangeRouter _axisChangeRouter = new AxisChangeRouter();

        public PercentPeak()
        {
            DefaultGroup = "spatial";

            _widthX = AddResult("percentOfPeak_XM_", ResultType.Size);
            _widthY = AddResult("percentOfPeak_Ym_", ResultType.Size);
            _widthD = AddResult("percentOfPeak", ResultType.Size);
            
            _axisChangeRouter.AxisChange += _axisChangeRouter_AxisChange;
        }

        public override void InitializeDependentResults()
        {
            _centroidX = GetDependentResult("centroidX");
            _centroidY = GetDependentResult("centroidY");
            _percentPeakClip = GetDependentResult("percentPeakClip");

            // The indicator is found by joining the OnAxis interface name to this partition's name
            // with a dot.
            _axisIndicator = (IIndicateOnAxis)_engine.GetInterfaceX(ResultEngineInterfaces.OnAxis.ToString() + "." + base.PartitionName);

            if (!_axisIndicator.AddCallback(_axisChangeRouter))
                throw new InvalidOperationException(Name + " calculation failed to register for onAxis change events");
            _axisIndicator.EventRefresh(_axisChangeRouter);
        }

  
        public override void Dispose()
        {
            _axisIndicator.RemoveCallback(_axisChangeRouter);
            
            base.Dispose();
        }

        private void _axisChangeRouter_AxisChange(bool b)
        {
            // Off axis the orientation is acquired; on axis a held one is released. In both cases
            // the widths are marked for recalculation.
            if (!_axisIndicator.OnAxis)
                _orientation = GetDependentResult("Orientation_DoesNotForceOffAxis");
            else
            {
                if (_orientation != null)
                {
                    ReleaseDependentResult(_orientation);
                    _orientation = null;
                }
            }

            _upToDate = false; // Need to re-calc this.
        }

        public override void ReceiveData(IFrame frame, ILineCollection lines)
        {
            base.ReceiveData(frame, lines);
            _currentFrame = frame;
        }

        public override void Calculate()
        {   
            bool onAxis = _axisIndicator.OnAxis;

            double orientation = onAxis ? 0 : (double)_orientation.Value;
            if(!onAxis)
            {
                const double valueChoice = Math.PI / 4.0;
                const double shiftIncrement = Math.PI / 2.0;

                // the width calculation now requires some orientation corrected value. The underlying line collection is
                // composed of pairs of lines for the X and Y calculation directions. The lines should be at the median
                // of the specified orientation, or the orientation + 90 degrees. For example, if the orientation is
                // 80 degrees, the lines at 80 and 170 would result in consistent calculated results. By taking the
                // range of PI/2 centered around the orientation value and shifting by 90 degrees, arriving at a median
                // that is numerically less than PI/4 in magnitude gives us consistent lines.
                while(orientation > valueChoice)
                {
                    // For example, 2.0 rad becomes 2.0 − 1.571 ≈ 0.429; after both loops the angle
                    // lies within [−π/4, π/4].
                    orientation -= shiftIncrement;
                }
                while(orientation < -valueChoice)
                {
                    orientation += shiftIncrement;
                }   
            }

            double x = (double)_centroidX.Value;
            double y = (double)_centroidY.Value;

            // The clip level is truncated to an int and compared with raw pixel values below.
            int clipValue = (int)_percentPeakClip.Value;

            LimitingFormat limitingFormat = new LimitingFormat(0, 0, new System.Windows.Point(x,y), LimitingType.Angular, LimitingShape.Rotated, orientation);

            // Combines a line collection built from the current frame and the rotated limit at the
            // centroid with _lines; its data is then pointed at the frame's pixels.
            LineCollection lineCollection = new LineCollection(_currentFrame, limitingFormat) + (LineCollection)_lines;

            lineCollection.Data = _currentFrame.Data;
            // Vertical yields the line used for the X count and Horizontal the one for Y, each
            // read from Lines[0].
            lineCollection.Direction = Fenreria.Interfaces.ResultEngine.Orientation.Vertical;

            double? countX = null;
            // Dividing by cos turns a count along the tilted line into a length; for example, 50
            // pixels at π/4 gives 70.7. With |angle| ≤ π/4 the factor is at most √2, and on axis
            // it is 1. With no lines the width stays null.
            if (lineCollection.LineCount > 0)
                countX = countPixels((IScanLine)lineCollection.Lines[0], clipValue) / Math.Cos(orientation);

            lineCollection.Direction = Fenreria.Interfaces.ResultEngine.Orientation.Horizontal;

            double? countY = null;
            if (lineCollection.LineCount > 0)
                countY = countPixels((IScanLine)lineCollection.Lines[0], clipValue) / Math.Cos(orientation);

            // Off axis the larger count is the X width and the smaller the Y width
            _widthX.Value = onAxis || !countX.HasValue || !countY.HasValue ? countX : Math.Max((double)countX, (double)countY);
            _widthY.Value = onAxis || !countX.HasValue || !countY.HasValue ? countY : Math.Min((double)countX, (double)countY);

            // The area count covers every line in _lines, not the rotated pair, and runs in
            // parallel. Each line sums locally and adds once through Interlocked.Add, so updates
            // to the shared total do not race.
            long totalArea = 0;
            int[] frameData = _lines.Data;
            int imageWidth = _lines.FrameWidth;

            Parallel.ForEach(_lines.Lines,
              (line) =>
              {
                  long localArea = 0;
                  var lineStartPoint = line.Start;
                  int lineY = (int)lineStartPoint.Y;
                  // Scans row Y from the start X to the end X inclusive, indexing the row-major
                  // frame as row × width + column.
                  for (int lineEnd = (int)line.End.X + 1, ix = (int)lineStartPoint.X; ix < lineEnd; ix++)
                  {
                      if (frameData[lineY * imageWidth + ix] >= clipValue)
                      {
                          localArea++;
                      }
                  }
                  System.Threading.Interlocked.Add(ref totalArea, localArea);


              });

            // From area A = πd²/4, d = √(4A/π); for example, 100 pixels gives about 11.28.
            _widthD.Value = Math.Sqrt((4 * totalArea) / Math.PI);
        }

        /// <summary>
        /// Reads line.Count values in turn from the scan line and counts those at or above the
        /// clip.
        /// </summary>
        private int countPixels(IScanLine line, int clipValue)
        {
            int count = 0;

            int pixels = line.Count;
            for(int i = 0; i < pixels; i++)
            {
                if(line.GetValueAndAdvance() >= clipValue)
                {
                    count++;
                }
            }

            return count;
        }
    }
}

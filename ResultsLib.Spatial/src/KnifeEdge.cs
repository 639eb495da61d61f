/*
 * Measures beam width from one frame by the knife-edge method. Pixel values are summed into a
 * strip profile along each of two axes, and the width is the distance between the points where a
 * profile's running sum passes a low and a high fraction of the frame total. On axis the strips
 * are plain columns and rows; off axis they are pixel lines slanted by the beam orientation,
 * traced with a step pattern from GetAdvanceArray. Calculate fills the two profile arrays,
 * publishes them as hidden results, then turns each into 10–90, 16–84 and programmable-clip
 * widths. Settings and axis state arrive through routers registered in InitializeDependentResults,
 * which must run before Calculate or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Fenreria.ResultEngine;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared.Routers.Result_Engine;

using EvsaLix.Results;
using EvsaLix.Configuration;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using EvsaLix.Application;

namespace ResultsLib.Spatial
{
    public class KnifeEdge : Calculation2D, IProgrammableCalculation, IApplicationConfigurable
    {
        public KnifeEdge()
        {
            Name = ProgrammableCalculationNames.KNIFE_EDGE.ToString();

            DefaultGroup = "spatial";

            // Each width is published three ways: an X and a Y value, whose meaning depends on
            // axis state (see Calculate), and their mean.
            _10_90X = AddResult("knifeEdge1090_XM_", ResultType.LENGTH);
            _10_90Y = AddResult("knifeEdge1090_Ym_", ResultType.LENGTH); 
            _10_90 = AddResult("knifeEdge1090", ResultType.LENGTH);

            _16_84X = AddResult("knifeEdge1684_XM_", ResultType.LENGTH);
            _16_84X.ISO = true;
            _16_84X.ISOReference = "11146-3 4.3";
            _16_84Y = AddResult("knifeEdge1684_Ym_", ResultType.LENGTH);
            _16_84Y.ISO = true;
            _16_84Y.ISOReference = "11146-3 4.3";
            _16_84 = AddResult("knifeEdge1684", ResultType.LENGTH);

            _progX = AddResult("knifeEdgeProg_XM_", ResultType.LENGTH);
            _progY = AddResult("knifeEdgeProg_Ym_", ResultType.LENGTH);
            _prog = AddResult("knifeEdgeProg", ResultType.LENGTH);

            // The raw profiles are hidden results, and MovingSlit reads them back by these names
            // instead of summing the frame itself.
            _xTotals = AddResult("KnifeEdgeTotals_X", ResultType.INTARRAY);
            _xTotals.Hide();
            _yTotals = AddResult("KnifeEdgeTotals_Y", ResultType.INTARRAY);
            _yTotals.Hide();

            // The handler is subscribed to the router here, but the router is only registered with
            // the settings manager in InitializeDependentResults.
            _settingsChangeRouter.KnifeEdgeSettingsChange += new Void_Object(KnifeEdgeSettingsChanged);
        }

        public override void InitializeDependentResults()
        {
            // get the total power/energy result
            _total = GetDependentResult("powerEnergyTotal");

            // get a reference to the programmablesettings manager
            _settingsManager = (IManageProgrammableSettings)((ISupportGetInterfaceX)_engine).GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString());

            // Initialisation stops here rather than going on with no source for the clip and
            // multiplier.
            if (_settingsManager == null)
                throw new InvalidOperationException(Name + " calculation is unable to find the result settings");

            if (!_settingsManager.AddCallback(_settingsChangeRouter))
                throw new InvalidOperationException(Name + " calculation failed to register for settings change events");

            // Registration comes first, so the router is already attached when the refresh is
            // requested.
            _settingsManager.EventRefresh(_settingsChangeRouter);

            // get a reference to the axis indicator
            _axisIndicator = (IIndicateOnAxis)((ISupportGetInterfaceX)_engine).GetInterfaceX(ResultEngineInterfaces.LOCATION_ON_AXIS.ToString() + "." + PartitionName);

            _axisChangeRouter.AxisChange += new Void_Bool(_axisChangeRouter_AxisChange);

            if (!_axisIndicator.AddCallback(_axisChangeRouter))
                throw new InvalidOperationException(Name + " calculation failed to register for onAxis change events");

            _axisIndicator.EventRefresh(_axisChangeRouter);
        }

        /// <summary>
        /// The orientation result is held only while the beam is off axis, because Calculate reads
        /// it only then. Going back on axis releases it and clears the field. Either way the
        /// results are marked stale. The bool argument is not read; OnAxis is queried directly.
        /// </summary>
        void _axisChangeRouter_AxisChange(bool b)
        {
            if (!_axisIndicator.OnAxis)
                _orientation = GetDependentResult("Orientation_DoesNotForceOffAxis");
            else if (_orientation != null)
            {
                ReleaseDependentResult(_orientation);
                _orientation = null;
            }

            _upToDate = false;
        }

        /// <summary>
        /// A null sender is caught by the check below, but a sender of another type fails the cast
        /// first with InvalidCastException.
        /// </summary>
        private void KnifeEdgeSettingsChanged(object sender)
        {
            IManageProgrammableSettings mgr = (IManageProgrammableSettings)sender;

            if (mgr == null)
                throw new InvalidOperationException("Expecting a ProgrammableSettingsManager here");

            SetProgrammableSettings(mgr.GetSettings(ProgrammableCalculationNames.KNIFE_EDGE.ToString()));
        }

        /// <summary>
        /// Both callbacks are removed before base disposal, which relies on
        /// InitializeDependentResults having set both fields.
        /// </summary>
        public override void Dispose()
        {
            _axisIndicator.RemoveCallback(_axisChangeRouter);
            _settingsManager.RemoveCallback(_settingsChangeRouter);

            base.Dispose();
        }

        public override void Calculate()
        {
            // A non-positive total leaves nothing to split into fractions, so every result is
            // cleared instead of computed.
            double frameTotal = (double)_total.Value.Value;

            if (frameTotal <= 0)
            {
                ClearResultValues();
                return;
            }

            bool onAxis = _axisIndicator.OnAxis;
            double angle = onAxis ? 0 : (double)_orientation.Value.Value;

            // Off axis, X and Y are reported as the larger and smaller width, so a quarter-turn
            // shift, which only swaps the two strip directions, does not change them. The shift
            // keeps the angle non-negative for the tangent test.
            if (angle < 0) angle += Math.PI / 2;

            // rowDistance is the perpendicular spacing of neighbouring strips, which start one
            // pixel apart along a row or column: cos(angle) up to 45 degrees and sin(angle) above
            // (tan > 1). On axis it is cos 0 = 1; off axis LoadTotalArraysOffAxis overwrites it by
            // the same rule.
            double tanAngle = Math.Tan(angle), rowDistance = tanAngle > 1.0 ? Math.Sin(angle) : Math.Cos(angle);

            // The frame is a flat row-major array, so pixel (x, y) sits at y * _frameWidth + x in
            // every loader.
            _data = ((IAcceptData)_lines).Data;
            _frameWidth = _lines.FrameWidth;

            if (onAxis) //if the angle is zero, accumulate total columns and rows
                LoadTotalArraysOnAxis();
            else //accumulate total columns and rows along a slope
                LoadTotalArraysOffAxis(angle, tanAngle, out rowDistance);

            // New arrays are allocated on each Calculate, so the published arrays are replaced
            // rather than refilled.
            _xTotals.OValue = _topLeftTotals;
            _yTotals.OValue = _topRightTotals;

            // GetDistance returns a width in strips, rowDistance turns it into pixels across the
            // strips, and the constant scales it. For example, edges at strips 2.0 and 7.0 with
            // rowDistance 1 give 5 * 1.561 = 7.805.
            double x_1090 = GetDistance(0.1, _topLeftTotals, frameTotal) * rowDistance * TEN_NINETY_MULTIPLIER;
            double y_1090 = GetDistance(0.1, _topRightTotals, frameTotal) * rowDistance * TEN_NINETY_MULTIPLIER;

            // On axis, X and Y follow the frame axes. Off axis there is no fixed pairing, so X
            // takes the larger width and Y the smaller.
            _10_90X.Value = onAxis ? x_1090 : Math.Max(x_1090, y_1090);
            _10_90Y.Value = onAxis ? y_1090 : Math.Min(x_1090, y_1090);
            _10_90.Value = (x_1090 + y_1090) / 2;

            double x_1684 = GetDistance(0.16, _topLeftTotals, frameTotal) * rowDistance * SIXTEEN_EIGHTYFOUR_MULTIPLIER;
            double y_1684 = GetDistance(0.16, _topRightTotals, frameTotal) * rowDistance * SIXTEEN_EIGHTYFOUR_MULTIPLIER;

            _16_84X.Value = onAxis ? x_1684 : Math.Max(x_1684, y_1684);
            _16_84Y.Value = onAxis ? y_1684 : Math.Min(x_1684, y_1684);
            _16_84.Value = (x_1684 + y_1684) / 2;

            // The programmable width puts the low edge at the user clip and the high edge at 1 -
            // clip, scaled by the user multiplier.
            double xProg = GetDistance(_progLowClip, _topLeftTotals, frameTotal) * rowDistance * _progMult;
            double yProg = GetDistance(_progLowClip, _topRightTotals, frameTotal) * rowDistance * _progMult;

            _progX.Value = onAxis ? xProg : Math.Max(xProg, yProg);
            _progY.Value = onAxis ? yProg : Math.Min(xProg, yProg);
            _prog.Value = (xProg + yProg) / 2;
        }

        /// <summary>
        /// Sums each column into _topLeftTotals and each row into _topRightTotals in one pass. Each
        /// line of the vertical set is walked as one row, with columns indexed from the first X
        /// line's start and rows from the first Y line's start.
        /// </summary>
        private void LoadTotalArraysOnAxis()
        {
            // we calculate x (normally on the top) first, as we need to know
            // the number of columns, and also need the starting column
            // when we accumulate the rows
            _lines.Direction = Fenreria.Interfaces.ResultEngine.Orientation.X_HORIZONTAL;
            int length = _lines.LineCount;
            int left = (int)_lines.Lines[0].Start.X;
            IList<ILineDef> xLines = _lines.Lines;

            _lines.Direction = Fenreria.Interfaces.ResultEngine.Orientation.Y_VERTICAL;
            int width = _lines.LineCount;
            int top = (int)_lines.Lines[0].Start.Y;
            IList<ILineDef> yLines = _lines.Lines;
            
            // allocate the arrays
            _topLeftTotals = new  long[length];
            _topRightTotals = new  long[width]; 

            // accumulate the totals along the lines
            foreach (ILineDef line in yLines)
            {
                Point p = line.Start;
                int y = (int)p.Y;
                // End.X is inclusive, hence the +1 on the exclusive loop bound.
                int end = (int)line.End.X+1;
                for (int x = (int)p.X; x < end; ++x)
                {
                    long sum = _data[y * _frameWidth + x];
                    // Each pixel counts once in its column sum and once in its row sum, so both
                    // arrays add up to the same amount.
                    _topLeftTotals[x - left] += sum;
                    _topRightTotals[y - top] += sum;
                }
            }
        }

        /// <summary>
        /// Sets up the bounding box, the array sizes, the step pattern and the per-row x limits,
        /// then sums along slanted lines in two directions. Whether the slope is steeper than 45
        /// degrees decides which loader walks backward.
        /// </summary>
        private void LoadTotalArraysOffAxis(double angle, double slope, out double rowDistance )
        {
            _lines.Direction = Fenreria.Interfaces.ResultEngine.Orientation.X_HORIZONTAL;
            int width = _lines.Lines.Count;
            _left = (int)_lines.Lines[0].Start.X;
            _right = (int)_lines.Lines[_lines.Lines.Count - 1].Start.X;

            _lines.Direction = Fenreria.Interfaces.ResultEngine.Orientation.Y_VERTICAL;
            int height = _lines.Lines.Count;
            _top = (int)_lines.Lines[0].Start.Y;
            _bottom = (int)_lines.Lines[_lines.Lines.Count - 1].Start.Y;

            // Both orderings of the box sides are tried and the larger count kept; the +1 adds one
            // more slot. For example, width 100, height 50 and slope 0.5 give max(124, 99) + 1 =
            // 125.
            int iterations = Math.Max(GetIterationCount(width, height, slope),
                GetIterationCount(height, width, slope)) + 1;

            _topLeftTotals = new long[iterations];
            _topRightTotals = new long[iterations];

            int max = Math.Max(width, height);

            // One flag per pixel along the longer side is enough for either loader, since neither
            // walks more pixels than that per line.
            bool[] moveOver = GetAdvanceArray(max, slope);

            int lines = _lines.LineCount;
            // These are exclusive x limits per row: a pixel counts only when Start.X - 1 < x <
            // End.X + 1. Direction is still Y_VERTICAL here, so entry i belongs to row _top + i,
            // which is how the loaders index it.
            _lineXBounds = new int[2, lines];

            for (int i = 0; i < lines; i++)
            {
                ILineDef l = _lines.Lines[i];
                _lineXBounds[0, i] = (int)l.Start.X - 1;
                _lineXBounds[1, i] = (int)l.End.X + 1;
            }

            // A slope above 1 is steeper than 45 degrees: rowDistance becomes sin(angle) and the
            // vertical loader runs forward. Otherwise rowDistance is cos(angle) and the vertical
            // loader runs backward; the horizontal loader always runs the opposite way.
            if (slope > 1)
            {
                rowDistance = Math.Sin(angle);
                LoadTotalArrayVertical(ref _topLeftTotals, ref moveOver, false);
                LoadTotalArrayHorizontal(ref _topRightTotals, ref moveOver, true);
            }
            else
            {
                rowDistance = Math.Cos(angle);
                LoadTotalArrayVertical(ref _topLeftTotals, ref moveOver, true);
                LoadTotalArrayHorizontal(ref _topRightTotals, ref moveOver, false);
            }
        }

        /// <summary>
        /// Sums pixels along slanted lines that walk across x, one line per entry of lineSums. Line
        /// ind starts on row _top + ind and moves up one row at each flagged step. Forward walks
        /// left to right and reads the flags upward; backward walks right to left and reads them
        /// downward from the far end, so the two directions give lines that lean opposite ways.
        /// </summary>
        private void LoadTotalArrayHorizontal(ref  long[] lineSums, ref bool[] moveOver, bool backward)
        {
            int xA = _left, xE = _right + 1, xVar = 1, rowVar = 0;

            if (backward)
            {
                xA = _right;
                xE = _left - 1;
                xVar = -1;
                rowVar = _right - _left;
            }

            for (int ind = 0; ind < lineSums.Length; ++ind)
            {
                int neCounter = rowVar;
                int yCur = _top + ind;
                for (int x = xA; x != xE; x += xVar)
                {
                    // The first pixel of each line never steps, so every line starts on its own
                    // row.
                    if (neCounter != rowVar && moveOver[neCounter])
                    {
                        --yCur;

                        // Once a line rises above the box the rest of it is outside too, so the
                        // walk ends.
                        if (yCur < _top) break;
                    }

                    neCounter += xVar;

                    // A line that starts below the box keeps walking, since its later steps up can
                    // bring it into the box.
                    if (yCur > _bottom) continue;

                    int yIndex = yCur - _top;
                    // Pixels outside the row's segment are skipped, so only the measured region is
                    // summed.
                    if (x <= _lineXBounds[0, yIndex] || x >= _lineXBounds[1, yIndex])
                        continue;

                    lineSums[ind] += (_data[_frameWidth * yCur + x]);
                }
            }
        }

        /// <summary>
        /// Uses the same scheme with the axes swapped: line ind starts at column _left + ind, walks
        /// along y, and moves one column left at each flagged step.
        /// </summary>
        private void LoadTotalArrayVertical(ref long[] lineSums, ref bool[] moveOver, bool backward)
        {
            int yA = _top, yE = _bottom + 1, yVar = 1, rowVar = 0;

            if (backward)
            {
                yA = _bottom;
                yE = _top - 1;
                yVar = -1;
                rowVar = _bottom - _top;
            }

            for (int ind = 0; ind < lineSums.Length; ++ind)
            {
                int neCounter = rowVar;
                int xCur = _left + ind;

                for (int y = yA; y != yE; y += yVar )
                {
                    if (neCounter != rowVar && moveOver[neCounter])
                    {
                        --xCur;

                        if (xCur < 0) break;
                    }

                    neCounter += yVar;

                    // Columns right of the box are skipped without ending the walk, since later
                    // steps move the line left into the box.
                    if (xCur > _right) continue;

                    // Bounds are looked up by row, as in the horizontal loader.
                    int yIndex = y - _top;
                    if (xCur <= _lineXBounds[0, yIndex] || xCur >= _lineXBounds[1, yIndex])
                        continue;

                    lineSums[ind] += (_data[_frameWidth * y + xCur]);
                }
            }
        }

        /// <summary>
        /// Returns w plus the whole number of pixels a line of this slope drifts across h. A slope
        /// above 1 is inverted and the sides are swapped, so the drift factor stays at most 1. The
        /// tiny subtraction stops an exact product from adding one: w=10, h=4, slope 0.5 gives 10 +
        /// (int)(2 - 1e-9) = 11.
        /// </summary>
        public static int GetIterationCount(int w, int h, double slope)
        {
            int iter = w;
            int alt = h;
            //slope length is knife edge length
            if (slope > 1.0)
            {
                slope = 1.0 / slope;
                iter = h;
                alt = w;
            }

            int offset = (int)(alt * slope - .000000001);

            return iter + offset;
        }
       
        /// <summary>
        /// Builds a Bresenham-style step pattern, where true means the line moves one pixel
        /// sideways at that position. The slope is folded into [0, 1] and scaled to integers by
        /// 32767, so roughly slope * length entries are true. For slope 0.5, m = 16383 and error
        /// starts at -1, so the entries alternate false, true, false, true. Slope 0 gives all false
        /// and slope 1 gives all true.
        /// </summary>
        public bool[] GetAdvanceArray(int length, double slope)
        {
            if(slope < 0) slope *= -1;

            if (slope > 1) slope = 1 / slope;

            //scale up slope as we're using integers instead of float
            int scaleUp = 32767;

            bool[] advanceArr = new bool[length];

            int m = (int)(slope * (double)scaleUp);
            int inc = scaleUp;
            // m2_minus_2inc equals 2m - 2inc, the correction applied after each step.
            int m2 = 2 * m, error = m2 - inc, m2_minus_2inc = error - inc;

            for (int i = 0; i < length; ++i)
            {
                if (error < 0)
                {
                    error += m2;
                    advanceArr[i] = false;
                }
                else
                {
                    error += m2_minus_2inc;
                    advanceArr[i] = true;
                }
            }

            return advanceArr;
        }


        /// <summary>
        /// Both FindEdge calls share total and counter, so the high-edge search resumes where the
        /// low edge stopped instead of rescanning. Starting counter at -1 makes the first addition
        /// land on bin 0. The result is in fractional strip indices.
        /// </summary>
        private double GetDistance(double low, long[] lineSum, double frameTotal)
        {
            double low2High = frameTotal * low;
            double hi2Low = frameTotal * (1 - low);
            double highEdge = 0, lowEdge = 0;
            int counter = -1;
            long total = 0;

            lowEdge = FindEdge(low2High, lineSum, ref total, ref counter);
            highEdge = FindEdge(hi2Low, lineSum, ref total, ref counter);

            //Calculate how many pixels the edge was
            return highEdge - lowEdge;
        }

        /// <summary>
        /// Adds bins until the running total reaches boundary or the last bin is used, then steps
        /// back by the fraction of that bin which overshot. For bins 10, 20, 30, 20, 20 and
        /// boundary 90, the total reaches 100 at bin 4, the overshoot is 10 / 20 = 0.5, and the
        /// result is 3.5. Boundary 10 is hit exactly at bin 0, giving 0, so the width is 3.5.
        /// </summary>
        private double FindEdge(double boundary, long[] lineSum, ref long total, ref int counter)
        {
            double decAmnt = 0;

            if (total < boundary)
            {
                do
                {
                    total += lineSum[++counter];
                } while (total < boundary && counter < lineSum.Length - 1);
            }
            //we're just right on the boundary...
            if (total == boundary || lineSum[counter] <= 0)
            {
                decAmnt = 0;
            }
            else
                decAmnt = (total - boundary) / ((double)lineSum[counter]);

            return counter - decAmnt;
        }

        /// <summary>
        /// Only 0 &lt; value &lt; 0.5 is accepted, which keeps the low edge below the high edge at
        /// 1 - value. An out-of-range value is not stored. Instead the current settings are written
        /// back, with this handler unsubscribed meanwhile so any change notification from
        /// AddSettings is not handled here.
        /// </summary>
        double Clip
        {
            set
            {
                if (value <= 0 || value >= .5)
                {
                    _settingsChangeRouter.KnifeEdgeSettingsChange -= new Fenreria.Interfaces.Events.Void_Object(KnifeEdgeSettingsChanged);
                    _settingsManager.AddSettings(ProgrammableCalculationNames.KNIFE_EDGE.ToString(), GetProgrammableSettings());
                    _settingsChangeRouter.KnifeEdgeSettingsChange += new Fenreria.Interfaces.Events.Void_Object(KnifeEdgeSettingsChanged);
                    return;
                }

                _progLowClip = value;
                _upToDate = false;
            }
        }

        /// <summary>
        /// Non-positive multipliers are dropped silently, without the write-back that Clip does.
        /// </summary>
        double Multiplier
        {
            set
            {
                if (value <= 0)
                    return;

                _progMult = value;
                _upToDate = false;
            }
        }

        /// <summary>
        /// A missing key keeps its current value and triggers a write-back of the full current
        /// settings, so the manager ends up holding both keys.
        /// </summary>
        public void SetProgrammableSettings(IPersistentStateDictionary nodes)
        {
            bool addMissingSettings = false;

            if (nodes.ContainsKey(KnifeEdgeSettings.CLIP.ToString()))
                Clip = (double)nodes[KnifeEdgeSettings.CLIP.ToString()];
            else
                addMissingSettings = true;

            if (nodes.ContainsKey(KnifeEdgeSettings.MULTIPLIER.ToString()))
                Multiplier = (double)nodes[KnifeEdgeSettings.MULTIPLIER.ToString()];
            else
                addMissingSettings = true;

            if (!addMissingSettings)
                return;

            _settingsChangeRouter.KnifeEdgeSettingsChange -= new Void_Object(KnifeEdgeSettingsChanged);
            _settingsManager.AddSettings(ProgrammableCalculationNames.KNIFE_EDGE.ToString(), GetProgrammableSettings());
            _settingsChangeRouter.KnifeEdgeSettingsChange += new Void_Object(KnifeEdgeSettingsChanged);
        }

        public IPersistentStateDictionary GetProgrammableSettings()
        {
            IPersistentStateDictionary dictionary = new PersistentStateDictionary();

            string key = KnifeEdgeSettings.CLIP.ToString();
            dictionary[key] = _progLowClip;

            key = KnifeEdgeSettings.MULTIPLIER.ToString();
            dictionary[key] = _progMult;

            return dictionary;
        }

        /// <summary>
        /// Under MMF_IMAGING all nine width results are hidden; the profile arrays are still
        /// computed.
        /// </summary>
        public void Configure(ApplicationTypes application)
        {
            if (application == ApplicationTypes.MMF_IMAGING)
            {
                _10_90X.Hide();
                _10_90Y.Hide();
                _10_90.Hide();
                _16_84X.Hide();
                _16_84X.Hide();
                _16_84X.Hide();
                _16_84Y.Hide();
                _16_84Y.Hide();
                _16_84Y.Hide();
                _16_84.Hide();
                _progX.Hide();
                _progY.Hide();
                _prog.Hide();
            }
        }

        public const double TEN_NINETY_MULTIPLIER = 1.561, SIXTEEN_EIGHTYFOUR_MULTIPLIER = 2.0;

        private IIndicateOnAxis _axisIndicator;
        private readonly AxisChangeRouter _axisChangeRouter = new AxisChangeRouter();
        private readonly ProgrammableCalculationChangeRouter _settingsChangeRouter = new ProgrammableCalculationChangeRouter();
        private IManageProgrammableSettings _settingsManager;

        private IResult _total;
        private IResult _orientation;
        private readonly IResult _10_90X, _10_90Y, _10_90;
        private readonly IResult _16_84X, _16_84Y, _16_84;
        private readonly IResult _progX, _progY, _prog;
        private readonly IResult _xTotals, _yTotals;

        /// <summary>
        /// The programmable defaults put the edges at 10% and 90% with multiplier 1.
        /// </summary>
        private double _progLowClip = 0.1, _progMult = 1;

        /// <summary>
        /// Strip profiles rebuilt on each Calculate: top-left holds the X-side profile and
        /// top-right the Y-side.
        /// </summary>
        private long[] _topLeftTotals, _topRightTotals;
        private int[] _data;
        private int _frameWidth;
        /// <summary>
        /// Bounding box of the measured region, set by LoadTotalArraysOffAxis and read by both
        /// slanted loaders.
        /// </summary>
        private int _left, _right, _top, _bottom;
        private int[,] _lineXBounds;
    }
}

/*
 * Takes the partition's centroid once per new frame and keeps running sums of x, y, x², y² and xy
 * beside the point list and a per-pixel count array, so each publish derives mean, spread and
 * orientation from the sums without walking the points. Calculate, Reset, WriteToFile and
 * ReadFromFile all work under one gate; Calculate, Reset and a ReadFromFile that finds points end
 * by publishing. Restart empties points, sums and counts together and sizes the counts to the
 * frame, keeping the three in step; a new frame size, a reset and a read all go through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// The beam centroid's drift: every frame's centroid (the partition's centroidX/centroidY)
    /// since the last reset, with their mean, spread (four standard deviations on each axis,
    /// 2√2 (σx² + σy²)^½ over both), the angle of their major axis (radians, ISO 11146's
    /// ½ atan2(2σxy, σx² − σy²)) and a frame of the camera's size counting the centroids per
    /// pixel (its peak the highest count); all in pixels, untranslated. The settings nodes
    /// (ProgrammableCalculationNames) drive it: adding to PositionalStability resets it, to
    /// WriteToFile has it put its centroids and count frame there, and to ReadFromFile replaces
    /// its centroids by those read. A new frame size starts over.
    /// </summary>
    public class PositionalStabilityCalculation : Calculation
    {
        /// <summary>
        /// Guards the points, sums, counts and sampled-frame fields, which both the frame path and
        /// the settings callbacks change.
        /// </summary>
        private readonly object _gate = new object();
        private readonly List<Point> _points = new List<Point>();
        private readonly ProgrammableCalculationChangeRouter _settingsRouter = new ProgrammableCalculationChangeRouter();
        private readonly IResult _frame;
        private readonly IResult _peak;
        private readonly IResult _orientation;
        private readonly IResult _d4Sigma;
        private readonly IResult _d4SigmaX;
        private readonly IResult _d4SigmaY;
        private readonly IResult _lastX;
        private readonly IResult _lastY;
        private readonly IResult _meanX;
        private readonly IResult _meanY;
        private IResult _centroidX;
        private IResult _centroidY;
        private IManageProgrammableSettings _settingsManager;
        private IFrame _currentFrame;
        private IFrame _sampledFrame;
        private ulong _sampledSequence;
        private DateTime _sampledTime;
        private int _width;
        private int _height;
        /// <summary>
        /// Row-major counts, width × height long; _countFrame wraps this same array.
        /// </summary>
        private int[] _counts = new int[0];
        private IFrame _countFrame = new Frame(0, 0, new int[0]);
        private int _highestCount;
        /// <summary>
        /// Running sums over _points, kept in step by Add and zeroed only by Restart.
        /// </summary>
        private double _sumX, _sumY, _sumXX, _sumYY, _sumXY;

        public PositionalStabilityCalculation()
        {
            Name = "PositionalStability";
            _frame = AddResult(PositionalStabilityResultNames.PositionalStabilityFrame.Name, ResultType.Object);
            _peak = AddResult(PositionalStabilityResultNames.PositionalStabilityPeak.Name, ResultType.Value);
            _orientation = AddResult(PositionalStabilityResultNames.PositionalStabilityOrientation.Name, ResultType.Value);
            _d4Sigma = AddResult(PositionalStabilityResultNames.PositionalStabilityD4Sigma.Name, ResultType.Center);
            _d4SigmaX = AddResult(PositionalStabilityResultNames.PositionalStabilityD4SigmaX.Name, ResultType.Center);
            _d4SigmaY = AddResult(PositionalStabilityResultNames.PositionalStabilityD4SigmaY.Name, ResultType.Center);
            _lastX = AddResult(PositionalStabilityResultNames.PositionalStabilityCentroidX.Name, ResultType.Center);
            _lastY = AddResult(PositionalStabilityResultNames.PositionalStabilityCentroidY.Name, ResultType.Center);
            _meanX = AddResult(PositionalStabilityResultNames.PositionalStabilityCentroidMeanX.Name, ResultType.Center);
            _meanY = AddResult(PositionalStabilityResultNames.PositionalStabilityCentroidMeanY.Name, ResultType.Center);
            foreach (var result in Results.Values.OfType<Result>())
                result.Hide();

            // These handlers take _gate as Calculate does, so a reset, write or read never
            // interleaves with sampling a frame.
            _settingsRouter.PositionalStabilitySettingsChange += sender => Reset();
            _settingsRouter.WriteToFileSettingsChange += WriteToFile;
            _settingsRouter.ReadFromFileSettingsChange += ReadFromFile;
        }

        public override void InitializeDependentResults()
        {
            // If either centroid is missing, the base records it and SafeCalculate clears these
            // results instead of calling Calculate.
            _centroidX = GetDependentResult("centroidX");
            _centroidY = GetDependentResult("centroidY");
            // Without a settings manager, the reset, write and read nodes have no effect.
            _settingsManager = _engine.GetInterfaceX(ResultEngineInterfaces.RESULT_SETTINGS.ToString()) as IManageProgrammableSettings;
            _settingsManager?.AddCallback(_settingsRouter);
        }

        public override void ReceiveData(IFrame frame, ILineCollection lines)
        {
            base.ReceiveData(frame, lines);
            lock (_gate)
                _currentFrame = frame;
        }

        /// <summary>
        /// Takes the frame's centroid once per frame (a recalculation of the same frame adds
        /// nothing; a buffer slot filled again is a new frame), then publishes.
        /// </summary>
        public override void Calculate()
        {
            lock (_gate)
            {
                var frame = _currentFrame;
                // A null frame skips sampling but still publishes, so a reset or read done before
                // any frame is shown.
                if (frame != null && (!ReferenceEquals(frame, _sampledFrame) || frame.SequenceID != _sampledSequence || frame.TimeStamp != _sampledTime))
                {
                    (_sampledFrame, _sampledSequence, _sampledTime) = (frame, frame.SequenceID, frame.TimeStamp);
                    // A new size drops every gathered centroid, since their counts index the old
                    // grid.
                    if (frame.Width != _width || frame.Height != _height)
                        Restart(frame.Width, frame.Height);

                    // Only double values that are not NaN count; a frame without both leaves the
                    // gathered set unchanged.
                    if (_centroidX?.Value is double x && _centroidY?.Value is double y && !double.IsNaN(x) && !double.IsNaN(y))
                        Add(new Point(x, y));
                }

                Publish();
            }
        }

        public override void Dispose()
        {
            _settingsManager?.RemoveCallback(_settingsRouter);
            base.Dispose();
        }

        private void Reset()
        {
            lock (_gate)
            {
                Restart(_width, _height);
                Publish();
            }
        }

        private void WriteToFile(object sender)
        {
            var node = (sender as IManageProgrammableSettings)?.GetSettings(ProgrammableCalculationNames.WriteToFile.ToString());
            if (node == null)
                return;

            lock (_gate)
            {
                node[PositionalStabilitySettings.Points.ToString()] = _points.ToList();
                // Both are copies: the stored list and counts do not change with later frames.
                node[PositionalStabilitySettings.Frame.ToString()] = new Frame(_width, _height, (int[])_counts.Clone());
            }
        }

        /// <summary>
        /// The centroids read, on a frame of the size read; the last one read stays the last centroid.
        /// </summary>
        private void ReadFromFile(object sender)
        {
            var node = (sender as IManageProgrammableSettings)?.GetSettings(ProgrammableCalculationNames.ReadFromFile.ToString());
            if (node == null || !node.TryGetValue(PositionalStabilitySettings.Points.ToString(), out IEnumerable<Point> points))
                return;

            lock (_gate)
            {
                node.TryGetValue(PositionalStabilitySettings.Frame.ToString(), out IFrame frame);
                // A file without a frame keeps the current size; the points are added again one by
                // one, so counts and peak are rebuilt from them rather than read.
                Restart(frame?.Width ?? _width, frame?.Height ?? _height);
                foreach (var point in points.ToList())
                    Add(point);

                Publish();
            }
        }

        private void Restart(int width, int height)
        {
            _width = width;
            _height = height;
            // A negative size gives an empty count array, so no centroid is counted. The count
            // frame is replaced, so a frame published earlier keeps its old counts.
            _counts = new int[Math.Max(width, 0) * Math.Max(height, 0)];
            _countFrame = new Frame(_width, _height, _counts);
            _highestCount = 0;
            _points.Clear();
            _sumX = _sumY = _sumXX = _sumYY = _sumXY = 0;
        }

        private void Add(Point point)
        {
            _points.Add(point);
            _sumX += point.X;
            _sumY += point.Y;
            _sumXX += point.X * point.X;
            _sumYY += point.Y * point.Y;
            _sumXY += point.X * point.Y;

            // Math.Round takes halves to even: (10.4, 3.5) goes to column 10, row 4, index 4 *
            // _width + 10. Points off the grid still enter the list and sums but not the counts or
            // peak.
            int column = (int)Math.Round(point.X), row = (int)Math.Round(point.Y);
            if (column >= 0 && column < _width && row >= 0 && row < _height)
                _highestCount = Math.Max(_highestCount, ++_counts[row * _width + column]);
        }

        private void Publish()
        {
            // The published frame shares the counts, so it shows every centroid added since.
            _frame.OValue = _countFrame;
            _peak.Value = _highestCount;
            int count = _points.Count;
            // With no points, only the count frame and peak stay published; the rest are cleared.
            if (count == 0)
            {
                foreach (var result in new[] { _orientation, _d4Sigma, _d4SigmaX, _d4SigmaY, _lastX, _lastY, _meanX, _meanY })
                    result.Value = null;
                return;
            }

            double meanX = _sumX / count, meanY = _sumY / count;
            // Population variance from the sums, E[x²] − mean²; rounding can push it slightly
            // below zero, hence the clamp before the square roots. For x values 1 and 3: mean 2,
            // variance 10/2 − 4 = 1.
            double varianceX = Math.Max(_sumXX / count - meanX * meanX, 0);
            double varianceY = Math.Max(_sumYY / count - meanY * meanY, 0);
            // Left unclamped, since covariance may be negative; for points (1, 1) and (3, 3) it is
            // 10/2 − 4 = 1.
            double covariance = _sumXY / count - meanX * meanY;
            _lastX.Value = _points[count - 1].X;
            _lastY.Value = _points[count - 1].Y;
            _meanX.Value = meanX;
            _meanY.Value = meanY;
            _d4SigmaX.Value = 4 * Math.Sqrt(varianceX);
            _d4SigmaY.Value = 4 * Math.Sqrt(varianceY);
            // For (1, 1) and (3, 3): both variances are 1, so D4σx = D4σy = 4 and D4σ = 2√2 · √2 =
            // 4.
            _d4Sigma.Value = 2 * Math.Sqrt(2) * Math.Sqrt(varianceX + varianceY);
            // The same two points give ½ atan2(2, 0) = π/4, the major axis along the diagonal;
            // halving keeps the angle within −π/2 and π/2.
            _orientation.Value = 0.5 * Math.Atan2(2 * covariance, varianceX - varianceY);
        }
    }
}

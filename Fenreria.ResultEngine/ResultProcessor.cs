using System;
using System.Collections.Generic;
using System.Linq;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine.Services;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// Computes one partition's results. Its calculations are its callbacks. Each frame is handed
    /// to every calculation with the lines of the partition within the aperture; then the
    /// calculations that are not current, and those reading their results, are computed one after
    /// another, producers before their readers.
    /// </summary>
    public class ResultProcessor : IResultProcessor, ISupportServerChange, ICalculationInvalidatable
    {
        /// <summary>
        /// Passes per frame or recalculation, for calculations a pass leaves not current; passes of
        /// a frame within an auto aperture that moved.
        /// </summary>
        private const int MaxPasses = 3;

        protected IFrame _currentFrame;
        protected ILineCollection _aperturedLines;
        protected IAutoAperture _autoAperture;
        protected IManualAperture _manualAperture;

        private readonly ISupportInterfaceX _engine;
        private readonly CalculationLocker _locker;
        private readonly IPartition _partition;
        private readonly List<ICalculation> _calculations = new List<ICalculation>();
        private bool _calculating;

        public ResultProcessor(ISupportInterfaceX engine, CalculationLocker locker, IPartition partition)
        {
            _engine = engine;
            _locker = locker;
            _partition = partition;
            _autoAperture = engine.GetInterfaceX(ResultEngineInterfaces.AUTO_APERTURE + "." + partition.Id) as IAutoAperture;
            _manualAperture = engine.GetInterfaceX(ResultEngineInterfaces.ManualAperture + "." + partition.Id) as IManualAperture;
        }

        public virtual void ReceiveFrame(IFrame frame)
        {
            lock (_locker)
            {
                _currentFrame = frame;
                (_autoAperture as Aperture)?.SetFrameSize(frame.Width, frame.Height);
                (_manualAperture as Aperture)?.SetFrameSize(frame.Width, frame.Height);
                // A frame is measured within the auto aperture it sets itself: computed again while
                // following the beam moves the aperture's pixels (as after another beam's frame,
                // when a stored frame is computed again).
                for (var pass = 0; pass < MaxPasses; pass++)
                {
                    var bounds = AutoApertureBounds(frame);
                    _aperturedLines = ApertureLines(frame);
                    foreach (var calculation in Calculations)
                    {
                        calculation.ReceiveData(frame, _aperturedLines);
                        (calculation as Calculation)?.Invalidate();
                    }

                    Recalculate();
                    if (AutoApertureBounds(frame).Equals(bounds))
                        break;
                }
            }
        }

        /// <summary>
        /// Computes the current frame again for the calculations that are no longer current.
        /// </summary>
        public void Recalculate()
        {
            lock (_locker)
            {
                if (_currentFrame == null || _calculating)
                    return;

                _calculating = true;
                try
                {
                    var ordered = DependencyOrder(Calculations);
                    for (var pass = 0; pass < MaxPasses && ordered.Any(c => !c.IsCurrent); pass++)
                        Calculate(ordered);
                    FollowBeam();
                }
                finally
                {
                    _calculating = false;
                }
            }
        }

        /// <summary>
        /// Drops the frame and clears every result; the next frame is computed from scratch.
        /// </summary>
        public void Reset()
        {
            lock (_locker)
            {
                _currentFrame = null;
                foreach (var calculation in Calculations)
                {
                    (calculation as Calculation)?.Invalidate();
                    (calculation as Calculation)?.ClearResultValues();
                }
            }
        }

        public virtual bool AddCallback(IServerChange callback)
        {
            if (!(callback is ICalculation calculation))
                return false;

            lock (_calculations)
            {
                if (_calculations.Contains(calculation))
                    return false;

                _calculations.Add(calculation);
                return true;
            }
        }

        public virtual bool RemoveCallback(IServerChange callback)
        {
            lock (_calculations)
                return callback is ICalculation calculation && _calculations.Remove(calculation);
        }

        public virtual void EventRefresh(IServerChange callback)
        {
        }

        private List<ICalculation> Calculations
        {
            get
            {
                lock (_calculations)
                    return new List<ICalculation>(_calculations);
            }
        }

        private void Calculate(List<ICalculation> ordered)
        {
            var calculated = new HashSet<ICalculation>();
            foreach (var calculation in ordered)
            {
                var producers = (calculation as Calculation)?.Producers ?? Enumerable.Empty<Calculation>();
                if (calculation.IsCurrent && !producers.Any(calculated.Contains))
                    continue;

                // Calculations may turn the shared lines; each starts from rows.
                _aperturedLines.Direction = Orientation.Y_VERTICAL;
                calculation.SafeCalculate();
                calculated.Add(calculation);
            }
        }

        /// <summary>
        /// The calculations with every producer before its readers.
        /// </summary>
        protected static List<ICalculation> DependencyOrder(List<ICalculation> calculations)
        {
            var ordered = new List<ICalculation>();
            var visited = new HashSet<ICalculation>();

            void Visit(ICalculation calculation)
            {
                if (!visited.Add(calculation))
                    return;

                foreach (var producer in (calculation as Calculation)?.Producers ?? Enumerable.Empty<Calculation>())
                {
                    if (calculations.Contains(producer))
                        Visit(producer);
                }

                ordered.Add(calculation);
            }

            calculations.ForEach(Visit);
            return ordered;
        }

        /// <summary>
        /// An enabled auto aperture follows the beam for the next frame: centred on the centroid,
        /// three beam widths wide (ISO 11146), in fractions of the frame.
        /// </summary>
        private void FollowBeam()
        {
            if (_autoAperture == null || !_autoAperture.IsEnabled)
                return;

            double? x = Value("centroidX"), y = Value("centroidY"), width = Value("BeamWidthX"), height = Value("BeamWidthY");
            if (x == null || y == null || !(width > 0) || !(height > 0))
                return;

            _autoAperture.CenterXPercent = (x.Value + 0.5) / _currentFrame.Width;
            _autoAperture.CenterYPercent = (y.Value + 0.5) / _currentFrame.Height;
            _autoAperture.WidthPercent = 3 * width.Value / _currentFrame.Width;
            _autoAperture.HeightPercent = 3 * height.Value / _currentFrame.Height;
        }

        private double? Value(string name)
        {
            return (_engine.GetInterfaceX(ResultEngineInterfaces.Results + "." + name) as IResult)?.Value;
        }

        /// <summary>
        /// The partition's rectangle, within the manual and the auto aperture where they are enabled.
        /// </summary>
        private LineCollection ApertureLines(IFrame frame)
        {
            int left = (int)Math.Round(frame.Width * _partition.OffsetX), top = (int)Math.Round(frame.Height * _partition.OffsetY);
            var lines = new LineCollection(frame, left, top,
                left + (int)Math.Round(frame.Width * _partition.Width) - 1, top + (int)Math.Round(frame.Height * _partition.Height) - 1);
            if (_manualAperture != null && _manualAperture.IsEnabled)
                lines = lines + Rectangle(frame, _manualAperture.WidthPercent, _manualAperture.HeightPercent, _manualAperture.CenterXPercent, _manualAperture.CenterYPercent);
            if (_autoAperture != null && _autoAperture.IsEnabled)
                lines = lines + Rectangle(frame, _autoAperture.WidthPercent, _autoAperture.HeightPercent, _autoAperture.CenterXPercent, _autoAperture.CenterYPercent);
            return lines;
        }

        private static LineCollection Rectangle(IFrame frame, double widthPercent, double heightPercent, double centerXPercent, double centerYPercent)
        {
            var (left, top, right, bottom) = Bounds(frame, widthPercent, heightPercent, centerXPercent, centerYPercent);
            return new LineCollection(frame, left, top, right, bottom);
        }

        private static (int, int, int, int) Bounds(IFrame frame, double widthPercent, double heightPercent, double centerXPercent, double centerYPercent)
        {
            double width = frame.Width * widthPercent, height = frame.Height * heightPercent;
            double centerX = frame.Width * centerXPercent, centerY = frame.Height * centerYPercent;
            return ((int)Math.Round(centerX - width / 2), (int)Math.Round(centerY - height / 2),
                (int)Math.Round(centerX + width / 2) - 1, (int)Math.Round(centerY + height / 2) - 1);
        }

        /// <summary>
        /// The auto aperture's pixels on the frame; none while it is off.
        /// </summary>
        private (int, int, int, int) AutoApertureBounds(IFrame frame) => _autoAperture != null && _autoAperture.IsEnabled
            ? Bounds(frame, _autoAperture.WidthPercent, _autoAperture.HeightPercent, _autoAperture.CenterXPercent, _autoAperture.CenterYPercent)
            : default;
    }
}

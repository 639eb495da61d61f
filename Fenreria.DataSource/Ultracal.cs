using System;
using System.Linq;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    /// <summary>
    /// The baseline calibration of the data source. A started calibration runs the source if it
    /// is stopped, waits for frames that show the beam blocked (or for BeamBlocked to be set),
    /// averages DarkFrames of them into a baseline and then takes that baseline off every frame
    /// until a calibration is ended in process or another camera is selected. It fails when the
    /// source stops before it is done.
    /// </summary>
    public class Ultracal : IUltracal, ISourceStartStopChange, IDataSourceChange
    {
        /// <summary>
        /// The dark frames averaged into a baseline.
        /// </summary>
        public const int DarkFrames = 25;

        private readonly ServerChangeCollection<IUltracalChange> _callbacks = new ServerChangeCollection<IUltracalChange>();
        private readonly ServerChangeCollection<IUltracalBeamDetectionChange> _detectionCallbacks = new ServerChangeCollection<IUltracalBeamDetectionChange>();
        private readonly ISupportGetInterfaceX _dsTrunk;
        private readonly object _lock = new object();
        private double[] _sum, _sumOfSquares;
        private int _averaged;
        private int[] _baseline;
        private bool _inProcess, _beamBlocked, _forced, _detected, _startedSource;

        public Ultracal(ISupportGetInterfaceX dsTrunk)
        {
            _dsTrunk = dsTrunk;
            Source.AddCallback(this);
            _dsTrunk.GetInterface<ISupportServerChange>(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString()).AddCallback(this);
        }

        private ISourceStartStop Source => _dsTrunk.GetInterface<ISourceStartStop>(DataSourceInterfaces.START_STOP_SOURCE.ToString());

        public bool UltracalInProcess => _inProcess;

        public bool BeamBlocked
        {
            get => _beamBlocked;
            set
            {
                lock (_lock)
                {
                    _forced = value && _inProcess;
                    _beamBlocked = value;
                }

                _detectionCallbacks.CallAll(cb => cb.BeamDetectionChanged(this));
            }
        }

        public double PercentAveraged => 100.0 * _averaged / DarkFrames;

        public double SNR { get; private set; }

        /// <summary>
        /// Whether a baseline is taken off the frames.
        /// </summary>
        public bool IsBaselineOn => _baseline != null;

        public void ToggleStart()
        {
            if (_inProcess)
            {
                End(false);
                return;
            }

            bool startSource;
            lock (_lock)
            {
                _inProcess = true;
                _baseline = null;
                _sum = _sumOfSquares = null;
                _averaged = 0;
                _beamBlocked = _forced = _detected = false;
                startSource = Source.Status != DataSourceStatus.Running;
            }

            _callbacks.CallAll(cb => cb.InProcessChanged(this));
            if (!startSource)
                return;

            _startedSource = true;
            Source.Start();
            if (Source.Status != DataSourceStatus.Running)
            {
                _startedSource = false;
                End(true);
            }
        }

        /// <summary>
        /// The raw frame (counts of bitsPerPixel bits) with the baseline taken off; during a
        /// calibration a dark frame is averaged in and handed on as it came.
        /// </summary>
        public int[] Process(int[] raw, int bitsPerPixel)
        {
            bool notifyDetection = false, notifyFive = false, done = false;
            lock (_lock)
            {
                if (!_inProcess)
                {
                    var baseline = _baseline;
                    if (baseline == null || baseline.Length != raw.Length)
                        return raw;

                    var corrected = new int[raw.Length];
                    for (int i = 0; i < raw.Length; i++)
                        corrected[i] = raw[i] - baseline[i];
                    return corrected;
                }

                bool blocked = _forced || LooksDark(raw, bitsPerPixel);
                notifyDetection = !_detected || blocked != _beamBlocked;
                _detected = true;
                _beamBlocked = blocked;
                if (blocked)
                {
                    if (_sum == null || _sum.Length != raw.Length)
                    {
                        (_sum, _sumOfSquares, _averaged) = (new double[raw.Length], new double[raw.Length], 0);
                    }

                    for (int i = 0; i < raw.Length; i++)
                    {
                        _sum[i] += raw[i];
                        _sumOfSquares[i] += (double)raw[i] * raw[i];
                    }

                    _averaged++;
                    notifyFive = _averaged % 5 == 0;
                    if (_averaged == DarkFrames)
                    {
                        Finish(bitsPerPixel);
                        done = true;
                    }
                }
            }

            if (notifyDetection)
                _detectionCallbacks.CallAll(cb => cb.BeamDetectionChanged(this));
            if (notifyFive)
                _callbacks.CallAll(cb => cb.FiveFramesAveraged(this));
            if (done)
                Ended();
            return raw;
        }

        /// <summary>
        /// The baseline is the mean of the dark frames; the noise is their mean variance about it.
        /// </summary>
        private void Finish(int bitsPerPixel)
        {
            _baseline = new int[_sum.Length];
            double variance = 0;
            for (int i = 0; i < _sum.Length; i++)
            {
                double mean = _sum[i] / _averaged;
                _baseline[i] = (int)Math.Round(mean);
                variance += Math.Max(_sumOfSquares[i] / _averaged - mean * mean, 0);
            }

            double noise = Math.Sqrt(variance / _sum.Length);
            SNR = noise > 0 ? 20 * Math.Log10(((1 << bitsPerPixel) - 1) / noise) : double.PositiveInfinity;
            _sum = _sumOfSquares = null;
            _inProcess = false;
        }

        /// <summary>
        /// Ends a calibration in process without a baseline; failed tells listeners it failed.
        /// </summary>
        private void End(bool failed)
        {
            lock (_lock)
            {
                if (!_inProcess)
                    return;

                _inProcess = false;
                _baseline = null;
                _sum = _sumOfSquares = null;
                _averaged = 0;
            }

            if (failed)
                _callbacks.CallAll(cb => cb.UltracalFailed(this));
            Ended();
        }

        private void Ended()
        {
            _callbacks.CallAll(cb => cb.InProcessChanged(this));
            if (_startedSource)
            {
                _startedSource = false;
                Source.Stop();
            }
        }

        /// <summary>
        /// Dark when nothing stands out of the frame's noise: its peak is within eight noise
        /// deviations (from the median absolute deviation of a sample of pixels) or 1 % of full
        /// scale of its median.
        /// </summary>
        private static bool LooksDark(int[] raw, int bitsPerPixel)
        {
            int step = Math.Max(raw.Length / 4096, 1);
            var sample = Enumerable.Range(0, raw.Length / step).Select(i => raw[i * step]).OrderBy(v => v).ToArray();
            double median = sample[sample.Length / 2];
            var deviations = sample.Select(v => Math.Abs(v - median)).OrderBy(v => v).ToArray();
            double sigma = 1.4826 * deviations[deviations.Length / 2];
            double threshold = Math.Max(8 * sigma, 0.01 * ((1 << bitsPerPixel) - 1));
            return raw.Max() - median <= threshold;
        }

        void ISourceStartStopChange.SourceStatusChanged(object sender)
        {
            if (_inProcess && ((ISourceStartStop)sender).Status != DataSourceStatus.Running)
            {
                _startedSource = false;
                End(true);
            }
        }

        void ISourceStartStopChange.SourceError(Exception error)
        {
        }

        void IDataSourceChange.DataSourceChanging(object sender)
        {
            End(_inProcess);
            lock (_lock)
                _baseline = null;
        }

        void IDataSourceChange.DataSourceChanged(object sender)
        {
        }

        void IDataSourceChange.DataSourceChangeFailed(object sender)
        {
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IUltracalChange) | _detectionCallbacks.AddCallback(callback as IUltracalBeamDetectionChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IUltracalChange) | _detectionCallbacks.RemoveCallback(callback as IUltracalBeamDetectionChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            (callback as IUltracalChange)?.InProcessChanged(this);
            (callback as IUltracalBeamDetectionChange)?.BeamDetectionChanged(this);
        }
    }
}

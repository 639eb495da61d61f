/*
 * Collects per-partition samples while frames are computed and keeps one Result object per
 * requested statistic, whose value is rewritten at each frame end. A frame is fed as one Sample
 * call per partition followed by FrameDone, which counts the frame and republishes every statistic
 * handed out by GetStatistic. The tables and counters are guarded by the lock on the sample table,
 * and published values are written after that lock is released. A setting change or a reset
 * empties the samples and sets every published statistic to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// The statistics of the results of every partition: each computed frame adds the numeric
    /// value of each result that supports statistics to its samples, as the mode lets it. A
    /// statistic is a result of its own (Min, Max, Mean, StdDev — the sample standard deviation —
    /// and SampleSize), null while it has no samples, its value sent to its callbacks after each
    /// frame. A change of mode, frame count or time starts the samples anew, as does a start of
    /// the data source while ResetOnStart is on.
    /// </summary>
    public class MasterStatistic : MarshalByRefObject, IMasterStatistic, ISourceStartStopChange
    {
        /// <summary>
        /// These are the canonical spellings: GetStatistic maps any casing onto them, and they end
        /// the statistic keys.
        /// </summary>
        public static readonly string[] StatisticNames = { "Min", "Max", "Mean", "StdDev", "SampleSize" };

        private readonly ServerChangeCollection<IMasterStatisticChange> _callbacks = new ServerChangeCollection<IMasterStatisticChange>(nameof(MasterStatistic));
        private readonly Dictionary<string, Samples> _samples = new Dictionary<string, Samples>();
        /// <summary>
        /// Keyed by "partition|result.Statistic"; entries are created on first request and are not
        /// removed when samples are cleared.
        /// </summary>
        private readonly Dictionary<string, Result> _statistics = new Dictionary<string, Result>();
        private StatisticMode _mode = StatisticMode.Continuous;
        private int _frameCount = 100, _frames;
        private TimeSpan _time = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Time of the first sample since the last clear; Time mode measures from it.
        /// </summary>
        private DateTime? _start;
        private bool _resetOnStart = true;

        public StatisticMode Mode
        {
            get => _mode;
            set => Change(() => _mode = value, cb => cb.ModeChanged(this));
        }

        public int FrameCount
        {
            get => _frameCount;
            // Clamped to at least 1, so 0 or a negative count becomes 1.
            set => Change(() => _frameCount = Math.Max(value, 1), cb => cb.FrameCountChanged(this));
        }

        public TimeSpan Time
        {
            get => _time;
            set => Change(() => _time = value, cb => cb.TimeChanged(this));
        }

        public bool ResetOnStart
        {
            get => _resetOnStart;
            set
            {
                _resetOnStart = value;
                // Only notifies; unlike the other settings, this keeps the samples.
                _callbacks.CallAll(cb => cb.ResetOnStartChanged(this));
            }
        }

        /// <summary>
        /// Applies a setting and clears under the lock, then notifies that setting's listeners
        /// outside it. Reset then clears again, publishes nulls and sends StatisticsReset.
        /// </summary>
        private void Change(Action change, Action<IMasterStatisticChange> notify)
        {
            lock (_samples)
            {
                change();
                Clear();
            }

            _callbacks.CallAll(notify);
            Reset();
        }

        public void Reset()
        {
            lock (_samples)
                Clear();
            Publish();
            _callbacks.CallAll(cb => cb.StatisticsReset(this));
        }

        private void Clear()
        {
            _samples.Clear();
            _frames = 0;
            _start = null;
        }

        /// <summary>
        /// Adds the partition's results of a frame computed at the time.
        /// </summary>
        public void Sample(string partitionId, IEnumerable<IResult> results, DateTime time)
        {
            lock (_samples)
            {
                // The first sample after a clear starts the time span.
                _start = _start ?? time;
                // && binds tighter than ||, so Frame mode stops once FrameCount frames are done
                // and Time mode once more than Time has passed. With FrameCount 100, frames 0 to
                // 99 are taken and later ones are ignored until a reset.
                if (_mode == StatisticMode.Frame && _frames >= _frameCount || _mode == StatisticMode.Time && time - _start.Value > _time)
                    return;

                // A result without a value, with NaN, or without statistics support adds nothing.
                foreach (var result in results.Where(r => r.StatisticsSupported && r.Value.HasValue && !double.IsNaN(r.Value.Value)))
                {
                    var key = Key(partitionId, result.Name);
                    if (!_samples.TryGetValue(key, out var samples))
                        _samples[key] = samples = new Samples();
                    // Window mode keeps the last FrameCount values; a window of 0 means running
                    // sums over everything.
                    samples.Add(result.Value.Value, _mode == StatisticMode.Window ? _frameCount : 0);
                }
            }
        }

        /// <summary>
        /// Ends a frame: the statistics take their new values.
        /// </summary>
        public void FrameDone()
        {
            lock (_samples)
                _frames++;
            Publish();
        }

        /// <summary>
        /// The statistic (one of StatisticNames, in any case) of the partition's result; null for
        /// a result without statistics or an unknown statistic.
        /// </summary>
        public IResult GetStatistic(string partitionId, IResult result, string statistic)
        {
            // An unknown name gives null; a known one in any casing takes its canonical spelling,
            // so "mean" and "Mean" share one result.
            var name = StatisticNames.FirstOrDefault(s => string.Equals(s, statistic, StringComparison.OrdinalIgnoreCase));
            if (result == null || !result.StatisticsSupported || name == null)
                return null;

            lock (_samples)
            {
                var key = Key(partitionId, result.Name) + "." + name;
                if (!_statistics.TryGetValue(key, out var value))
                {
                    // Created once per key and cached, so repeated calls return the same object,
                    // which Publish updates. Marking it unsupported makes Sample skip it if it is
                    // fed back.
                    _statistics[key] = value = new Result(result.Name + "." + name, result.ResultType, null) { StatisticsSupported = false };
                    value.Value = Value(Key(partitionId, result.Name), name);
                }

                return value;
            }
        }

        private void Publish()
        {
            List<(Result Result, double? Value)> values;
            lock (_samples)
            {
                values = _statistics.Select(s =>
                {
                    int dot = s.Key.LastIndexOf('.');
                    // Statistic names hold no dot, so splitting at the last dot recovers the
                    // sample key even when the partition or result name contains dots.
                    return (s.Value, Value(s.Key.Substring(0, dot), s.Key.Substring(dot + 1)));
                }).ToList();
            }

            foreach (var (result, value) in values)
                result.Value = value;
        }

        private double? Value(string key, string statistic)
        {
            // A key with no samples, as after a clear, yields null.
            return _samples.TryGetValue(key, out var samples) ? samples.Get(statistic) : null;
        }

        private static string Key(string partitionId, string resultName) => partitionId + "|" + resultName;

        void ISourceStartStopChange.SourceStatusChanged(object sender)
        {
            // Only a Running status resets; other statuses, and senders that are not an
            // ISourceStartStop, are ignored.
            if (_resetOnStart && (sender as ISourceStartStop)?.Status == DataSourceStatus.Running)
                Reset();
        }

        void ISourceStartStopChange.SourceError(Exception error)
        {
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IMasterStatisticChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IMasterStatisticChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            if (callback is IMasterStatisticChange change)
            {
                change.ModeChanged(this);
                change.FrameCountChanged(this);
                change.TimeChanged(this);
                change.ResetOnStartChanged(this);
            }
        }

        /// <summary>
        /// One result's samples: running sums of all of them (window 0), or the last window kept.
        /// </summary>
        private class Samples
        {
            private readonly Queue<double> _window = new Queue<double>();
            private long _count;
            private double _sum, _sumOfSquares, _min = double.MaxValue, _max = double.MinValue;

            public void Add(double value, int window)
            {
                // In window mode the queue is trimmed and every sum and extreme is recomputed from
                // it. A window of 3 after 1, 2, 3, 4 keeps 2, 3, 4: count 3, mean 3, min 2, max 4.
                if (window > 0)
                {
                    _window.Enqueue(value);
                    while (_window.Count > window)
                        _window.Dequeue();
                    (_count, _sum, _sumOfSquares) = (_window.Count, _window.Sum(), _window.Sum(v => v * v));
                    (_min, _max) = (_window.Min(), _window.Max());
                    return;
                }

                // Running sums: min and max start at the extreme doubles and are not read while
                // the count is 0.
                _count++;
                _sum += value;
                _sumOfSquares += value * value;
                _min = Math.Min(_min, value);
                _max = Math.Max(_max, value);
            }

            public double? Get(string statistic)
            {
                if (_count == 0)
                    return null;

                double mean = _sum / _count;
                switch (statistic)
                {
                    case "Min":
                        return _min;
                    case "Max":
                        return _max;
                    case "Mean":
                        return mean;
                    case "StdDev":
                        // This is sqrt((Σx² − n·mean²)/(n − 1)), with the difference clamped at 0
                        // against rounding. For samples 2 and 4: 20 − 2·9 = 2, over 1, gives about
                        // 1.414.
                        return _count < 2 ? 0 : Math.Sqrt(Math.Max(_sumOfSquares - _count * mean * mean, 0) / (_count - 1));
                    // Reached only by SampleSize, since GetStatistic passes only the listed names.
                    default:
                        return _count;
                }
            }
        }
    }
}

/*
 * Holds one chart line's time-ordered values, capped at MaxValueCount, together with display
 * settings and running timestamp and value bounds, and announces each change on NewData as a
 * StripChartSeriesPart. Append and AppendRange modify the collection through
 * UserInterfaceTask.Invoke, trim the oldest entries beyond the cap, update the bounds, and then
 * emit one of three parts. Data that goes back in time emits Replace; a plain addition emits
 * Append; an addition that also trimmed emits AppendAndTrim with the new oldest timestamp.
 * MinValue and MaxValue cover every value since the last clear or reset, including values trimmed
 * away. Clear empties everything and emits an empty Replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows.Media;
using EvsaLix.Extensions;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Results;
using EvsaLix.UI.ViewModels;

namespace EvsaLix.UI.Charts
{
    public class StripChartSeries : ViewModelBase
    {
        /// <summary>
        /// Default cap of 10000 values per series.
        /// </summary>
        private static readonly Count DefaultMaxValueCount = new Count(10000);
        /// <summary>
        /// Owned by the series and disposed with it.
        /// </summary>
        private readonly Subject<StripChartSeriesPart> _newDataObservable;
        /// <summary>
        /// Every change to this collection goes through UserInterfaceTask.Invoke.
        /// </summary>
        private readonly DynamicData.Binding.ObservableCollectionExtended<StripSeriesValue> _values;
        private Color _color;
        private string _displayName;
        private double _lineStroke;
        private DateTime? _maxTimestamp;
        private double? _maxValue;
        private Count _maxValueCount;
        private DateTime? _minTimestamp;
        private double? _minValue;

        public StripChartSeries(ChartIdentifier identifier)
            : this(identifier, DefaultMaxValueCount)
        {
        }

        public StripChartSeries(ChartIdentifier identifier, Count maxValueCount)
        {
            if (identifier == null)
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            Identifier = identifier.ResultValueIdentifier;
            ChartHost = identifier.Host;
            // The MaxValueCount setter runs here while _values is still null, which is why
            // CheckForTrim checks _values for null. No part is emitted at this point.
            MaxValueCount = maxValueCount ?? throw new ArgumentNullException(nameof(maxValueCount));
            _values = new DynamicData.Binding.ObservableCollectionExtended<StripSeriesValue>();
            _newDataObservable = new Subject<StripChartSeriesPart>().DisposeWith(this);
            LineStroke = 4;
        }

        /// <summary>
        /// Lowering the cap below the current count trims at once and emits a Trim part. Raising it
        /// emits nothing.
        /// </summary>
        public Count MaxValueCount
        {
            get => _maxValueCount;
            set
            {
                _maxValueCount = value;
                var trimTimestamp = CheckForTrim();
                if (trimTimestamp.HasValue)
                {
                    _newDataObservable.OnNext(StripChartSeriesPart.Trim(trimTimestamp));
                }
            }
        }

        public ChartHost ChartHost { get; }

        public ResultValueIdentifier Identifier { get; }

        public IObservable<StripChartSeriesPart> NewData => _newDataObservable;

        public Color Color
        {
            get => _color;
            set => UpdateProperty(ref _color, value);
        }

        public double LineStroke
        {
            get => _lineStroke;
            set => UpdateProperty(ref _lineStroke, value);
        }

        public string DisplayName
        {
            get => _displayName;
            set => UpdateProperty(ref _displayName, value);
        }

        public IReadOnlyList<StripSeriesValue> Values => _values;

        public DateTime? MinTimestamp
        {
            get => _minTimestamp;
            private set => UpdateProperty(ref _minTimestamp, value);
        }

        public DateTime? MaxTimestamp
        {
            get => _maxTimestamp;
            private set => UpdateProperty(ref _maxTimestamp, value);
        }

        public double? MinValue
        {
            get => _minValue;
            private set => UpdateProperty(ref _minValue, value);
        }

        public double? MaxValue
        {
            get => _maxValue;
            private set => UpdateProperty(ref _maxValue, value);
        }

        public void Append(StripSeriesValue value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Reset is decided from the last stored value before the update. Example: last value
            // at 12:00:05 and new value at 12:00:03 means the series is cleared, keeps only the
            // new value, and emits Replace.
            var lastValue = _values.Count > 0 ? _values[_values.Count - 1] : null;
            var reset = lastValue != null && lastValue.Timestamp > value.Timestamp;

            UserInterfaceTask.Invoke(() =>
            {
                if (reset)
                {
                    ClearSeries();
                }

                _values.Add(value);

                if (!MinValue.HasValue || value.Value < MinValue.Value)
                {
                    MinValue = value.Value;
                }

                if (!MaxValue.HasValue || value.Value > MaxValue.Value)
                {
                    MaxValue = value.Value;
                }
            });

            // Trim runs after the add. Example: cap 3 holding t1..t3, then append t4, gives a
            // count of 4, so t1 is removed and the part is AppendAndTrim(t2, t4).
            var trimmedTimestamp = CheckForTrim();

            StripChartSeriesPart newData;
            if (reset)
            {
                newData = StripChartSeriesPart.Replace(value);
            }
            else if (trimmedTimestamp == null)
            {
                newData = StripChartSeriesPart.Append(value);
            }
            else
            {
                newData = StripChartSeriesPart.AppendAndTrim(trimmedTimestamp, value);
            }


            // Read from the collection ends, so after a trim MinTimestamp is the oldest value
            // kept.
            MinTimestamp = _values.FirstOrDefault()?.Timestamp;
            MaxTimestamp = _values.LastOrDefault()?.Timestamp;

            // Emitted last, after the bounds properties are up to date.
            _newDataObservable.OnNext(newData);
        }

        public void AppendRange(IList<StripSeriesValue> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            // The input is sorted by timestamp, and OrderBy keeps equal timestamps in their input
            // order. A reset happens if any new value is earlier than the current last one. An
            // empty list emits an empty Append.
            var orderedValues = values.OrderBy(x => x.Timestamp).ToList();

            var lastValue = _values.Count > 0 ? _values[_values.Count - 1] : null;
            var reset = lastValue != null && orderedValues.Any(v => lastValue.Timestamp > v.Timestamp);

            UserInterfaceTask.Invoke(() =>
            {
                if (reset)
                {
                    ClearSeries();
                }

                _values.AddRange(orderedValues);

                // Loops over the unsorted input, which gives the same extremes as the sorted list.
                foreach (var value in values)
                {
                    if (!MinValue.HasValue || value.Value < MinValue.Value)
                    {
                        MinValue = value.Value;
                    }

                    // Same rule as Append: MaxValue is set when it is unset or when the value
                    // exceeds it.
                    if (MaxValue.HasValue)
                    {
                        if (!(value.Value > MaxValue.Value))
                        {
                            continue;
                        }
                    }

                    MaxValue = value.Value;
                }
            });

            var trimmedTimestamp = CheckForTrim();

            StripChartSeriesPart newData;
            if (reset)
            {
                newData = StripChartSeriesPart.Replace(orderedValues);
            }
            else if (trimmedTimestamp == null)
            {
                newData = StripChartSeriesPart.Append(orderedValues);
            }
            else
            {
                newData = StripChartSeriesPart.AppendAndTrim(trimmedTimestamp, orderedValues);
            }

            MinTimestamp = _values.FirstOrDefault()?.Timestamp;
            MaxTimestamp = _values.LastOrDefault()?.Timestamp;

            _newDataObservable.OnNext(newData);
        }

        public void Clear()
        {
            UserInterfaceTask.Invoke(
                () =>
                {
                    ClearSeries();
                });

            // An empty Replace tells subscribers to drop every point.
            _newDataObservable.OnNext(StripChartSeriesPart.Replace(new StripSeriesValue[0]));
        }

        /// <summary>
        /// Removes the excess from the front and returns the timestamp of the oldest remaining
        /// value, or null when nothing was removed. Example: count 10005 with cap 10000 removes 5.
        /// </summary>
        private DateTime? CheckForTrim()
        {
            DateTime? trimTimestamp = null;

            if (_values != null && _values.Count > MaxValueCount.Value)
            {
                UserInterfaceTask.Invoke(() =>
                {
                    _values.RemoveRange(0, _values.Count - MaxValueCount.Value);
                });
                trimTimestamp = _values[0].Timestamp;
            }

            return trimTimestamp;
        }

        /// <summary>
        /// Called only inside UserInterfaceTask.Invoke. The bounds go back to null so the next
        /// value sets them afresh.
        /// </summary>
        private void ClearSeries()
        {
            _values.Clear();
            MinTimestamp = null;
            MaxTimestamp = null;
            MinValue = null;
            MaxValue = null;
        }
    }
}

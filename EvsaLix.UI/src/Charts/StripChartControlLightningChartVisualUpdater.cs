/*
 * Drives one LightningChart for a set of StripChartSeries, keeping one per-series updater for each
 * series, keyed by the series instance. AddSeries and RemoveSeries change that dictionary, refit
 * the chart range, and then rebuild a single merged subscription over every series' NewData
 * stream. Each emission from that subscription schedules another refit. FindBoundsOfData supplies
 * the refit with the combined time and value extents, with timestamps converted to date-time axis
 * values. Disposal releases the merged subscription and every remaining per-series updater.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.Axes;
using EvsaLix.Extensions;
using EvsaLix.Extensions.ValueTypes;

namespace EvsaLix.UI.Charts
{
    internal class StripChartControlLightningChartVisualUpdater : SeriesLightningChartVisualUpdater
    {
        /// <summary>
        /// Adding the same series instance twice makes Dictionary.Add throw.
        /// </summary>
        private readonly Dictionary<StripChartSeries, StripChartSeriesLightningChartVisualUpdater>
            _stripChartSeries =
                new Dictionary<StripChartSeries, StripChartSeriesLightningChartVisualUpdater>();

        /// <summary>
        /// The merged NewData subscription, replaced on every add and remove.
        /// </summary>
        private IDisposable _valueObservable;

        public StripChartControlLightningChartVisualUpdater(LightningChart chart) : base(chart)
        {
            // Registered with DisposeWith, so disposing this updater also disposes every
            // per-series updater still in the dictionary.
            Disposable.Create(() =>
            {
                _stripChartSeries.ForEachValue(s => s.Dispose());
            }).DisposeWith(this);
        }

        public void AddSeries(StripChartSeries series)
        {
            UseChart(chart =>
            {
                _stripChartSeries.Add(
                    series,
                    new StripChartSeriesLightningChartVisualUpdater(chart, series));
                SetChartRange();
                // The data observable is rebuilt on every add and remove because the merge is formed
                // over a fixed set of series.
                BuildUpdateObservable();
            });
        }

        public void RemoveSeries(StripChartSeries series)
        {
            // Removing a series that was never added does nothing.
            if (_stripChartSeries.TryGetValue(series, out var updater))
            {
                updater.Dispose();
                _stripChartSeries.Remove(series);
                SetChartRange();
                BuildUpdateObservable();
            }
        }

        protected override void ConfigureChart(LightningChart chart)
        {
            base.ConfigureChart(chart);

            var xAxis = chart.ViewXY.XAxes[0];
            xAxis.ValueType = AxisValueType.DateTime;
            xAxis.AutoFormatLabels = false;

            xAxis.LabelsTimeFormat = "dd/MM/yyyy HH:mm:ss.ff";
        }

        /// <summary>
        /// Takes the minimum and maximum over all series. A series with null timestamps or values
        /// never wins a comparison, so it is ignored unless it comes first, and then the next
        /// series overwrites it. Example: A spans 10..20 with values 1..5 and B spans 15..30 with
        /// values -2..3, giving x 10..30 and y -2..5.
        /// </summary>
        protected override ChartBounds FindBoundsOfData()
        {
            double? minX = null;
            double? maxX = null;
            double? minY = null;
            double? maxY = null;

            _stripChartSeries.ForEachKey(
                profile =>
                {
                    var minTime = GetXAxisValueForTimeStamp(profile.MinTimestamp);
                    var maxTime = GetXAxisValueForTimeStamp(profile.MaxTimestamp);

                    if (minX == null || minTime < minX)
                    {
                        minX = minTime;
                    }

                    if (maxX == null || maxTime > maxX)
                    {
                        maxX = maxTime;
                    }

                    if (minY == null || profile.MinValue < minY)
                    {
                        minY = profile.MinValue;
                    }

                    if (maxY == null || profile.MaxValue > maxY)
                    {
                        maxY = profile.MaxValue;
                    }
                });

            // Comparisons with null are false, so the null checks return null bounds when no
            // series has data.
            if (maxX < minX || maxX == null || minX == null)
            {
                return null;
            }

            if (maxY < minY || minY == null || maxY == null)
            {
                return null;
            }

            return new ChartBounds(minX.Value, maxX.Value, minY.Value, maxY.Value);
        }

        /// <summary>
        /// Padding is 10% of the span rounded to a whole number, plus 1. Example: 0..42 gives 4.2,
        /// then 4, then 5, so the axis is -5..47. A flat value of 3 still gets 2..4.
        /// </summary>
        protected override void UpdateYAxis(LightningChart chart, double min, double max)
        {
            var range = Math.Abs(max - min);
            var padding = range * 0.1;
            padding = Math.Round(padding, 0) + 1;
            chart.ViewXY.YAxes[0].SetRange(min - padding, max + padding);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _valueObservable?.Dispose();
            }

            base.Dispose(disposing);
        }

        private void BuildUpdateObservable()
        {
            // The old merge is disposed first, so each emission triggers only one refit.
            _valueObservable?.Dispose();

            // Merge fires whenever any series produces a new part, so one busy series alongside
            // a quiet one still triggers a refit. With no series it never fires.
            _valueObservable = Observable.Merge(
                _stripChartSeries.Keys.Select(s => s.NewData))
                .Subscribe(_ =>
                {
                    // The refit is posted through Invoker rather than run inside the emitting
                    // call, and the returned task is not awaited.
                    Invoker.InvokeAsync(() => { SetChartRange(); })
                        .Forget();
                });
        }

        /// <summary>
        /// Null passes through, so FindBoundsOfData can skip series without data.
        /// </summary>
        private double? GetXAxisValueForTimeStamp(DateTime? timestamp)
        {
            if (timestamp == null)
            {
                return null;
            }

            return UseChart(c => c.ViewXY.XAxes[0].DateTimeToAxisValue(timestamp.Value));
        }
    }
}

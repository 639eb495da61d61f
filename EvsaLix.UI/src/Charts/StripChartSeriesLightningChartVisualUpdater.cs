/*
 * Mirrors a StripChartSeries onto a LightningChart point-line series. ConfigureChart builds that
 * series and subscribes to the source's Color and LineStroke changes and to its NewData stream. It
 * also registers cleanup with this updater, so disposal unhooks the handler and removes the series
 * from the view. Each StripChartSeriesPart goes through HandleNewChartData, which runs on Invoker,
 * drops work once disposed, and then replaces, appends or trims points, converting timestamps to
 * X-axis values. SetOrigin moves the axis date origin only while the series holds no points.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;

using Arction.Wpf.Charting;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.SeriesXY;

using EvsaLix.Extensions;

namespace EvsaLix.UI.Charts
{
    internal sealed class StripChartSeriesLightningChartVisualUpdater
        : LightningChartVisualUpdater
    {
        private readonly StripChartSeries _stripChartSeries;

        /// <summary>
        /// Assigned only in ConfigureChart; UpdateBoundItems and both handlers read it, so
        /// ConfigureChart must have run before any of them.
        /// </summary>
        private PointLineSeries _series;

        public StripChartSeriesLightningChartVisualUpdater(LightningChart chart, StripChartSeries stripChartSeries)
            : base(chart)
        {
            _stripChartSeries = stripChartSeries;
        }

        /// <summary>
        /// Re-applies color and width, then resends every current value as a Replace part, so the
        /// chart points are rebuilt from Values rather than appended to.
        /// </summary>
        public void UpdateBoundItems()
        {
            _series.LineStyle.Color = _stripChartSeries.Color;
            _series.LineStyle.Width = (float)_stripChartSeries.LineStroke;
            HandleNewChartData(_series, StripChartSeriesPart.Replace(_stripChartSeries.Values.ToArray()));
        }

        protected override void ConfigureChart(LightningChart chart)
        {
            var series = new PointLineSeries(chart.ViewXY, chart.ViewXY.XAxes[0], chart.ViewXY.YAxes[0])
            {
                LineStyle =
            {
                Color = _stripChartSeries.Color,
                AntiAliasing = LineAntialias.Normal,
                Width = (float)_stripChartSeries.LineStroke
            },
                AllowUserInteraction = false,
                ShowInLegendBox = false,
                Visible = true,
                LineVisible = true,
                PointsVisible = false
            };

            _series = series;

            // Only Color and LineStroke are mirrored; any other property change is ignored.
            // Updates go through Invoker, like the data path.
            void OnSeriesPropertyChanged(System.Object sender, System.ComponentModel.PropertyChangedEventArgs args)
            {
                switch (args.PropertyName)
                {
                    case nameof(StripChartSeries.Color):
                        Invoker.Invoke(() => _series.LineStyle.Color = _stripChartSeries.Color);
                        break;
                    case nameof(StripChartSeries.LineStroke):
                        Invoker.Invoke(() => _series.LineStyle.Width = (float)_stripChartSeries.LineStroke);
                        break;
                }
            }

            _stripChartSeries.PropertyChanged += OnSeriesPropertyChanged;

            // The subscription ends when this updater is disposed.
            _stripChartSeries.NewData.Subscribe(d => HandleNewChartData(_series, d))
                                     .DisposeWith(this);

            chart.ViewXY.PointLineSeries.Add(series);

            // On disposal, detaches the property handler and removes the series from the view; the
            // series object itself is registered for disposal just below.
            Disposable.Create(() => _stripChartSeries.PropertyChanged -= OnSeriesPropertyChanged)
                      .DisposeWith(this);
            Disposable.Create(() => chart.ViewXY.PointLineSeries.Remove(_series))
                      .DisposeWith(this);

            series.DisposeWith(this);
        }

        private void HandleNewChartData(PointLineSeries series, StripChartSeriesPart part)
        {
            Invoker.Invoke(
                () =>
                {
                    // Checked inside the invoked action because it can run after this updater has
                    // been disposed and its series removed.
                    if (IsDisposed)
                    {
                        return;
                    }

                    UseChart(
                        chart =>
                        {
                            // A chart without an X axis has no scale to convert timestamps
                            // against, so the part is dropped.
                            if (chart.ViewXY?.XAxes == null || chart.ViewXY.XAxes.Count == 0)
                            {
                                return;
                            }

                            AxisX xAxis = chart.ViewXY.XAxes[0];

                            // X values depend on the axis date origin, so the origin is moved
                            // before the timestamps are converted. An empty Replace part clears
                            // the points and leaves the origin alone.
                            if (part.ReplaceAll)
                            {
                                if (part.NewValues.Count > 0)
                                {
                                    SetOrigin(series, part.NewValues[0].Timestamp);
                                }

                                series.SetValues(
                                    part.NewValues.Select(v => xAxis.DateTimeToAxisValue(v.Timestamp)).ToArray(),
                                    part.NewValues.Select(v => v.Value).ToArray()
                                );
                            }
                            else
                            {
                                // Only an empty series takes its origin from the first appended
                                // value; existing points keep the origin they were converted with.
                                if (series.PointCount == 0
                                    && part.NewValues.Count > 0)
                                {
                                    SetOrigin(series, part.NewValues[0].Timestamp);
                                }

                                series.AddPoints(
                                    part.NewValues.Select(v => new SeriesPoint(xAxis.DateTimeToAxisValue(v.Timestamp), v.Value))
                                        .ToArray(),
                                    false
                                );
                            }

                            // Deletes points whose X lies before the trim time. SetOrigin then
                            // acts only if that emptied the series: if every point was older, the
                            // origin becomes the trim timestamp's date.
                            if (part.TrimTimestamp.HasValue)
                            {
                                series.DeletePointsBeforeX(xAxis.DateTimeToAxisValue(part.TrimTimestamp.Value));
                                SetOrigin(series, part.TrimTimestamp.Value);
                            }
                        }
                    );
                }
            );
        }

        /// <summary>
        /// Sets only day, month and year, so the time of day is dropped: a 14:30 timestamp gives an
        /// origin at that date. It does nothing while the series has points, keeping their X values
        /// consistent.
        /// </summary>
        private void SetOrigin(PointLineSeries series, DateTime timeStamp)
        {
            UseChart(
                chart =>
                {
                    AxisX xAxis = chart.ViewXY.XAxes[0];
                    if (series.Points == null
                    || series.Points.Length == 0)
                    {
                        xAxis.DateOriginDay = timeStamp.Day;
                        xAxis.DateOriginMonth = timeStamp.Month;
                        xAxis.DateOriginYear = timeStamp.Year;
                    }
                }
            );
        }
    }
}

/*
 * Draws one ProfileSeries on a LightningChart as a PointLineSeries and keeps it in step with the
 * view model. ConfigureChart creates the series, follows color changes, redraws when values
 * change, and keeps one FixedLineLightningChartVisualUpdater per overlay line. Teardown is
 * registered with DisposeWith(this). Chart changes are sent through Invoker and UseChart, and
 * UpdateProfile reuses its point buffer while the profile length stays the same.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.SeriesXY;
using EvsaLix.Extensions;
using EvsaLix.UI.Adapters;

namespace EvsaLix.UI.ProfileDisplay
{
    internal sealed class ProfileSeriesLightningChartVisualUpdater : LightningChartVisualUpdater
    {
        /// <summary>
        /// Keyed by the fixed line, whose equality is by name ignoring case, so TryAdd ignores a
        /// second line with the same name.
        /// </summary>
        private readonly ConcurrentDictionary<ProfileSeriesFixedLine, FixedLineLightningChartVisualUpdater> _fixedLineUpdaters = new ConcurrentDictionary<ProfileSeriesFixedLine, FixedLineLightningChartVisualUpdater>();
        /// <summary>
        /// Reused across redraws while the profile length stays the same.
        /// </summary>
        private SeriesPoint[] _buffer;
        private PointLineSeries _series;

        public ProfileSeriesLightningChartVisualUpdater(LightningChart chart, ProfileSeries profileSeries) : base(chart)
        {
            ProfileSeries = profileSeries;
        }

        internal ProfileSeries ProfileSeries { get; }

        /// <summary>
        /// Depends on ConfigureChart having already created _series; it reapplies color, overlay
        /// lines and points in one pass.
        /// </summary>
        public void UpdateBoundItems()
        {
            _series.LineStyle.Color = ProfileSeries.Color;
            _fixedLineUpdaters.ForEachValue(u => u.UpdateBoundItems());
            UpdateProfile(_series, ProfileSeries.GetValues());
        }

        protected override void ConfigureChart(LightningChart chart)
        {
            _series = new PointLineSeries(chart.ViewXY, chart.ViewXY.XAxes[0], chart.ViewXY.YAxes[0])
            {
                LineStyle =
                {
                    Color = ProfileSeries.Color,
                    AntiAliasing = LineAntialias.Normal,
                    Width = 2
                },
                AllowUserInteraction = false,
                ShowInLegendBox = true,
                Visible = true,
                LineVisible = true,
                PointsVisible = false
            };

            chart.ViewXY.PointLineSeries.Add(_series);

            void HandleProfileSeriesPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
            {
                switch (args.PropertyName)
                {
                    case nameof(ProfileSeries.Color):
                        // The color is applied through Invoker because the notification may arrive
                        // on a thread other than the one the chart uses.
                        Invoker.Invoke(() => _series.LineStyle.Color = ProfileSeries.Color);
                        break;
                }
            }

            ProfileSeries.PropertyChanged += HandleProfileSeriesPropertyChanged;

            // StartWith draws the current values at once, before the first change is signaled.
            ProfileSeries.ValuesChanged.StartWith(System.Reactive.Unit.Default)
                         .Subscribe(_ => UpdateProfile(_series, ProfileSeries.GetValues()))
                         .DisposeWith(this);

            // Disposal unhooks the handler and takes the series off the chart before disposing the
            // series itself.
            Disposable.Create(() => ProfileSeries.PropertyChanged -= HandleProfileSeriesPropertyChanged).DisposeWith(this);
            Disposable.Create(() => chart.ViewXY.PointLineSeries.Remove(_series)).DisposeWith(this);
            _series.DisposeWith(this);

            // The first delegate makes an updater for each line that appears; the second disposes
            // and forgets the updater of a line that goes away.
            ProfileSeries.FixedLines.ForEveryReadOnlyItem(fl => _fixedLineUpdaters.TryAdd(fl, new FixedLineLightningChartVisualUpdater(chart, fl)),
                                                          fl =>
                                                          {
                                                              if (_fixedLineUpdaters.TryGetValue(fl, out var updater))
                                                              {
                                                                  updater.Dispose();
                                                                  _fixedLineUpdaters.TryRemove(fl, out var _);
                                                              }
                                                          })
                         .DisposeWith(this);
        }

        /// <summary>
        /// For a profile of the same length as last time, the existing buffer is refilled and only
        /// InvalidateData is requested, so Points is not reassigned; 500 points followed by 500
        /// reuse the array, and then 600 allocate a new one. An empty profile assigns an empty
        /// array and drops the buffer, so the next non-empty profile allocates again.
        /// </summary>
        private void UpdateProfile(PointLineSeries series, ReadOnlySpan<ProfileValue> profile)
        {
            if (profile == null || profile.Length == 0)
            {
                _buffer = null;
                Update(Array.Empty<SeriesPoint>());
                return;
            }

            var allocated = false;

            if (_buffer is null || _buffer.Length != profile.Length)
            {
                _buffer = new SeriesPoint[profile.Length];
                allocated = true;
            }

            for (var i = 0; i < profile.Length; i++)
            {
                // The ref writes X and Y straight into the array element the chart already holds.
                ref var currentPoint = ref _buffer[i];
                var item = profile[i];
                currentPoint.X = item.Position;
                currentPoint.Y = item.Intensity;
            }

            if (allocated)
            {
                Update(_buffer);
            }
            else
            {
                UpdateData();
            }

            void Update(SeriesPoint[] buffer)
            {
                Invoker.Invoke(() => UseChart(_ => series.Points = buffer));
            }

            void UpdateData()
            {
                Invoker.Invoke(() => UseChart(_ => series.InvalidateData()));
            }
        }
    }
}

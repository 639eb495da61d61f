/*
 * A WPF templated control that shows live strip-chart series and forwards its dependency property
 * values to a chart visual updater that exists only while a LightningChart is loaded.
 * OnApplyTemplate finds the host grid and builds a LazyLightningChart from three callbacks:
 * create, destroy and load. The load callback builds a fresh updater. Once that updater reports
 * Loaded, it pushes units, fit mode, series and auto-range in one Suspend/Resume batch. Property
 * changes that arrive while no updater exists are skipped here and picked up in that batch. Zoom
 * changes write back into AutoAdjustRange, which binds two-way by default.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using EvsaLix.Extensions;
using EvsaLix.UI.ProfileDisplay;

namespace EvsaLix.UI.Charts
{
    public sealed class StripChartControl : Control, IDisposable
    {
        /// <summary>
        /// Each new list replaces the previous subscription through SetSeries. A null list, or a
        /// list set before the updater exists, leaves no series hooked until the Loaded handler
        /// calls SetSeries again.
        /// </summary>
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(
                "Series",
                typeof(IReadOnlyList<StripChartSeries>),
                typeof(StripChartControl),
                new PropertyMetadata(
                    (d, args) => ((StripChartControl)d).SetSeries(args.NewValue as IReadOnlyList<StripChartSeries>)));

        public static readonly DependencyProperty UnitsProperty = DependencyProperty.Register(
            "Units",
            typeof(string),
            typeof(StripChartControl),
            new PropertyMetadata(null, OnUnitsChanged));

        /// <summary>
        /// Two-way by default so that CheckAutoRange turning the flag off when the user zooms flows
        /// back to the bound source.
        /// </summary>
        public static readonly DependencyProperty AutoAdjustRangeProperty =
            DependencyProperty.Register(
                "AutoAdjustRange",
                typeof(bool),
                typeof(StripChartControl),
                new FrameworkPropertyMetadata(
                    true,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (o, args) => ((StripChartControl)o).SetAutoAdjustRange((bool)args.NewValue)));

        public static readonly DependencyProperty FitModeProperty = DependencyProperty.Register(
            "FitMode",
            typeof(ProfileFitMode),
            typeof(StripChartControl),
            new PropertyMetadata(ProfileFitMode.Linear, OnFitModeChanged));

        /// <summary>
        /// Created anew in each OnApplyTemplate call. Its callbacks create and tear down
        /// _visualUpdater.
        /// </summary>
        private LazyLightningChart _chart;

        private Grid _chartHost;

        /// <summary>
        /// Holds at most one list's add/remove hookup, because UnhookProfiles disposes it before
        /// every new subscription.
        /// </summary>
        private IDisposable _seriesSubscription;
        /// <summary>
        /// Null before LoadChart and after DestroyChart, so every use is null-guarded.
        /// </summary>
        private StripChartControlLightningChartVisualUpdater _visualUpdater;

        static StripChartControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(StripChartControl),
                new FrameworkPropertyMetadata(typeof(StripChartControl)));
        }

        public ProfileFitMode FitMode
        {
            get => (ProfileFitMode)GetValue(FitModeProperty);
            set => SetValue(FitModeProperty, value);
        }

        public bool AutoAdjustRange
        {
            get => (bool)GetValue(AutoAdjustRangeProperty);
            set => SetValue(AutoAdjustRangeProperty, value);
        }


        public string Units
        {
            get => (string)GetValue(UnitsProperty);
            set => SetValue(UnitsProperty, value);
        }

        public IReadOnlyList<StripChartSeries> Series
        {
            get => (IReadOnlyList<StripChartSeries>)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must supply a Grid named PART_ChartHost, because CreateChart and
            // DestroyChart use it without a null check.
            _chartHost = Template.FindName("PART_ChartHost", this) as Grid;

            _chart = new LazyLightningChart(
                this,
                CreateChart,
                DestroyChart,
                LoadChart,
                true);
        }

        /// <summary>
        /// Runs on every zoom change. Auto-range stays on only while the chart is fully zoomed out,
        /// and the property callback then passes the new flag back to the updater.
        /// </summary>
        private void CheckAutoRange()
        {
            if (_visualUpdater != null)
            {
                AutoAdjustRange = _visualUpdater.IsAtMinZoom;
            }
        }

        private void CreateChart(Arction.Wpf.Charting.LightningChart chart)
        {
            _chartHost.Children.Add(chart);
            // Places the chart in row 1 of the host grid.
            Grid.SetRow(chart, 1);
        }

        private void DestroyChart(Arction.Wpf.Charting.LightningChart chart)
        {
            // Series are unhooked before the updater is disposed, so that list changes no longer
            // call into a disposed updater.
            UnhookProfiles();

            _visualUpdater?.Dispose();
            _visualUpdater = null;

            _chartHost.Children.Remove(chart);
        }

        private void LoadChart(Arction.Wpf.Charting.LightningChart chart)
        {
            // Disposes any updater left from an earlier load, so that only one updater drives the
            // chart.
            _visualUpdater?.Dispose();
            _visualUpdater = new StripChartControlLightningChartVisualUpdater(chart)
            {
                ZoomChange = CheckAutoRange
            };

            // Settings are applied only once the updater reports Loaded. The null checks cover a
            // chart destroyed before that happens. Auto-range is set after the series are in
            // place.
            _visualUpdater.Loaded.Subscribe(
                _ =>
                {
                    _visualUpdater?.Suspend();
                    _visualUpdater?.SetXAxisText(SPResource.Timestamp);
                    _visualUpdater?.SetYAxisText(Units);
                    _visualUpdater?.SetFitMode(FitMode);
                    // SetSeries, rather than adding each item directly, replaces any subscription
                    // made earlier.
                    SetSeries(Series);
                    _visualUpdater?.SetAutoRange(AutoAdjustRange);
                    _visualUpdater?.Resume();
                });
        }

        private static void OnFitModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StripChartControl chart)
            {
                // With no updater yet, the new mode is applied later from the Loaded handler.
                chart._visualUpdater?.SetFitMode((ProfileFitMode)e.NewValue);
            }
        }

        private static void OnUnitsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is StripChartControl chart)
            {
                chart._visualUpdater?.SetYAxisText((string)e.NewValue);
            }
        }


        private void SetAutoAdjustRange(bool autoAdjust)
        {
            _visualUpdater?.SetAutoRange(autoAdjust);
        }


        private void SetSeries(IReadOnlyList<StripChartSeries> series)
        {
            UnhookProfiles();

            if (series != null && _visualUpdater != null)
            {
                // The first delegate adds items to the updater and the second removes them, so the
                // chart follows later changes to the list as well as its current contents.
                _seriesSubscription = series.ForEveryReadOnlyItem(p => _visualUpdater.AddSeries(p),
                    p => _visualUpdater.RemoveSeries(p));
            }
        }

        private void UnhookProfiles()
        {
            _seriesSubscription?.Dispose();
            _seriesSubscription = null;
        }

        /// <summary>
        /// Disposes only the lazy chart; the updater and series subscription are released through
        /// DestroyChart.
        /// </summary>
        public void Dispose()
        {
            _chart?.Dispose();
        }
    }
}

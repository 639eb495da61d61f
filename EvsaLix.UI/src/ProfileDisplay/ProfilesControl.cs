/*
 * A WPF control that hosts a LightningChart inside its template and plots a list of ProfileSeries.
 * Dependency properties hold the axis limits, unit labels, scaling, fit mode and auto-range flag.
 * Their change callbacks pass new values to the visual updater when one exists; otherwise the
 * values are only stored until LoadChart reads them. OnApplyTemplate creates a LazyLightningChart
 * with create, destroy and load callbacks. The load callback builds the updater and, once its
 * Loaded signal arrives, pushes every setting, attaches the profiles and subscribes to updater
 * events. Those events are mirrored into read-only dependency properties and re-raised as the
 * control's own events.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using EvsaLix.IO;
using EvsaLix.Results;
using EvsaLix.UI.Charts;
using EvsaLix.UI.ViewModels;

namespace EvsaLix.UI.ProfileDisplay
{
    /// <summary>
    /// Satisfies IChartControl by exposing value/coordinate conversion plus the margin, screen-area
    /// and bounds properties and events that the updater reports.
    /// </summary>
    public sealed class ProfilesControl : Control, IDisposable, IChartControl
    {
        /// <summary>
        /// The callback calls SetProfiles with the new list; a value that is not an
        /// IReadOnlyList&lt;ProfileSeries&gt; becomes null through the as cast, which only unhooks
        /// the current list.
        /// </summary>
        public static readonly DependencyProperty ProfilesProperty =
            DependencyProperty.Register(nameof(Profiles), typeof(IReadOnlyList<ProfileSeries>),
                typeof(ProfilesControl), new PropertyMetadata((d, args) =>
                    ((ProfilesControl) d).SetProfiles(args.NewValue as IReadOnlyList<ProfileSeries>)));

        /// <summary>
        /// Used in the Y-axis title as the resource prefix followed by the units in parentheses; a
        /// null value concatenates as an empty string, giving "()".
        /// </summary>
        public static readonly DependencyProperty IntensityUnitsProperty =
            DependencyProperty.Register(nameof(IntensityUnits), typeof(string),
                typeof(ProfilesControl), new PropertyMetadata(null, OnIntensityUnitsChanged));

        /// <summary>
        /// The four nullable range properties share OnFixedRangePropertyChanged, which rebuilds a
        /// ChartBounds from all four, so changing any one resends the whole set.
        /// </summary>
        public static readonly DependencyProperty MaxYProperty =
            DependencyProperty.Register(nameof(MaxY), typeof(double?),
                typeof(ProfilesControl), new FrameworkPropertyMetadata(null, OnFixedRangePropertyChanged));

        public static readonly DependencyProperty MinYProperty =
            DependencyProperty.Register(nameof(MinY), typeof(double?),
                typeof(ProfilesControl), new PropertyMetadata(null, OnFixedRangePropertyChanged));

        public static readonly DependencyProperty MinXProperty =
            DependencyProperty.Register(nameof(MinX), typeof(double?),
                typeof(ProfilesControl), new PropertyMetadata(null, OnFixedRangePropertyChanged));

        public static readonly DependencyProperty MaxXProperty =
            DependencyProperty.Register(nameof(MaxX), typeof(double?),
                typeof(ProfilesControl), new PropertyMetadata(null, OnFixedRangePropertyChanged));

        public static readonly DependencyProperty ScaleToDataProperty =
            DependencyProperty.Register(nameof(ScaleToData), typeof(bool),
                typeof(ProfilesControl), new PropertyMetadata(false, OnScaleToDataChanged));

        /// <summary>
        /// Binds two-way by default because the control writes this property itself from
        /// CheckAutoRange when the zoom changes, so a bound source follows the chart's zoom state.
        /// </summary>
        public static readonly DependencyProperty AutoAdjustRangeProperty =
            DependencyProperty.Register(nameof(AutoAdjustRange), typeof(bool),
                typeof(ProfilesControl),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (o, args) => ((ProfilesControl) o).SetAutoAdjustRange((bool) args.NewValue)));

        public static readonly DependencyProperty PositionUnitsProperty =
            DependencyProperty.Register(nameof(PositionUnits), typeof(string),
                typeof(ProfilesControl), new PropertyMetadata(null, OnPositionUnitsChanged));

        /// <summary>
        /// Defaults to ProfileFitMode.Linear; changes are passed on through SetFitMode.
        /// </summary>
        public static readonly DependencyProperty FitModeProperty =
            DependencyProperty.Register(nameof(FitMode), typeof(ProfileFitMode), 
                typeof(ProfilesControl), new PropertyMetadata(ProfileFitMode.Linear, OnFitModeChanged));

        /// <summary>
        /// Read-only keys: only this class can set these values, through the private setters below,
        /// and it does so from updater events.
        /// </summary>
        private static readonly DependencyPropertyKey ChartMarginPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(ChartMargin), typeof(Thickness), typeof(ProfilesControl), new PropertyMetadata(default(Thickness)));

        /// <summary>   The chart margins. </summary>
        public static readonly DependencyProperty ChartMarginProperty = ChartMarginPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey ChartAreaPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(ChartScreenArea), typeof(Rect), typeof(ProfilesControl), new PropertyMetadata(default(Rect)));

        private static readonly DependencyPropertyKey ChartVisibleBoundsPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(ChartVisibleBounds), typeof(ChartBounds), typeof(ProfilesControl), new PropertyMetadata(null));

        private static readonly DependencyPropertyKey ChartDataBoundsPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(ChartDataBounds), typeof(ChartBounds), typeof(ProfilesControl), new PropertyMetadata(null));

        /// <summary> The visible bounds of the chart.</summary>
        public static readonly DependencyProperty ChartVisibleBoundsProperty = ChartVisibleBoundsPropertyKey.DependencyProperty;

        /// <summary>   The Chart's data bounds </summary>
        public static readonly DependencyProperty ChartDataBoundsProperty = ChartDataBoundsPropertyKey.DependencyProperty;


        /// <summary>   The chart's visible area. </summary>
        public static readonly DependencyProperty ChartScreenAreaProperty = ChartAreaPropertyKey.DependencyProperty;

        /// <summary>
        /// Points the default style key at this type so the theme style, whose template must
        /// contain PART_ChartHost, is applied.
        /// </summary>
        static ProfilesControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProfilesControl), 
                new FrameworkPropertyMetadata(typeof(ProfilesControl)));
        }

        public double? MinY
        {
            get => (double?) GetValue(MinYProperty);
            set => SetValue(MinYProperty, value);
        }

        public double? MinX
        {
            get => (double?) GetValue(MinXProperty);
            set => SetValue(MinXProperty, value);
        }

        public double? MaxX
        {
            get => (double?) GetValue(MaxXProperty);
            set => SetValue(MaxXProperty, value);
        }

        public double? MaxY
        {
            get => (double?) GetValue(MaxYProperty);
            set => SetValue(MaxYProperty, value);
        }

        public bool ScaleToData
        {
            get => (bool) GetValue(ScaleToDataProperty);
            set => SetValue(ScaleToDataProperty, value);
        }

        public ProfileFitMode FitMode
        {
            get => (ProfileFitMode) GetValue(FitModeProperty);
            set => SetValue(FitModeProperty, value);
        }

        public string PositionUnits
        {
            get => (string) GetValue(PositionUnitsProperty);
            set => SetValue(PositionUnitsProperty, value);
        }

        /// <summary>
        /// Assigning this runs SetAutoAdjustRange, which calls SetAutoRange on the updater, so a
        /// write from CheckAutoRange is sent back to the chart.
        /// </summary>
        public bool AutoAdjustRange
        {
            get => (bool) GetValue(AutoAdjustRangeProperty);
            set => SetValue(AutoAdjustRangeProperty, value);
        }

        public string IntensityUnits {
            get => (string) GetValue(IntensityUnitsProperty);
            set => SetValue(IntensityUnitsProperty, value);
        }

        public IReadOnlyList<ProfileSeries> Profiles
        {
            get => (IReadOnlyList<ProfileSeries>) GetValue(ProfilesProperty);
            set => SetValue(ProfilesProperty, value);
        }

        /// <summary>
        /// Null until LoadChart copies the updater's bounds, then kept current by
        /// OnDataBoundsChanged.
        /// </summary>
        public ChartBounds ChartDataBounds
        {
            get => (ChartBounds) GetValue(ChartDataBoundsProperty);
            private set => SetValue(ChartDataBoundsPropertyKey, value);
        }

        public ChartBounds ChartVisibleBounds
        {
            get => (ChartBounds) GetValue(ChartVisibleBoundsProperty);
            private set => SetValue(ChartVisibleBoundsPropertyKey, value);
        }

        public Thickness ChartMargin
        {
            get => (Thickness) GetValue(ChartMarginProperty);
            private set => SetValue(ChartMarginPropertyKey, value);
        }

        public Rect ChartScreenArea
        {
            get => (Rect) GetValue(ChartScreenAreaProperty);
            private set => SetValue(ChartAreaPropertyKey, value);
        }

        /// <summary>   Event queue for all listeners interested in ChartMarginChanged events. </summary>
        public event EventHandler<ChartMarginEventArgs> ChartMarginChanged;

        /// <summary>
        /// Raised on every CalculateChartArea call, even when the rectangle has not changed.
        /// </summary>
        public event EventHandler<ChartScreenAreaEventArgs> ChartScreenAreaChanged;
        public event EventHandler<ChartBoundsEventArgs> ChartDataBoundsChanged;

        /// <summary>   Convert a chart value to screen coordinates. </summary>
        /// <param name="chartValue"> The chart value. </param>
        /// <returns>   The coordinates for value. </returns>
        public Point GetCoordinatesForValue(ChartValue chartValue)
        {
            // ChartValue X maps to the profile position and Y to intensity; with no updater loaded
            // the result is a default Point at (0,0).
            return _visualUpdater?.GetCoordinatesForValue(new Adapters.ProfileValue(chartValue.X, chartValue.Y)) ?? new Point();
        }

        /// <summary>   Convert chart screen coordinates to a chart value. </summary>
        /// <param name="coordinates"> The coordinates. </param>
        /// <returns>   The value for coordinates. </returns>
        public ChartValue GetValueForCoordinates(Point coordinates)
        {
            // Returns null when no chart is loaded, so callers must check the result before using
            // it.
            if (_visualUpdater != null)
            {
                var result = _visualUpdater.GetValueForCoordinates(coordinates);
                return new ChartValue(result.Position, result.Intensity);
            }

            return null;
        }

        /// <summary>   Event queue for all listeners interested in ChartVisibleBoundsChanged events. </summary>
        public event EventHandler<ChartBoundsEventArgs> ChartVisibleBoundsChanged;

        public void Dispose()
        {
            _chart?.Dispose();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must supply a Grid named PART_ChartHost; CreateChart and DestroyChart
            // use _chartHost without a null check.
            _chartHost = Template.FindName("PART_ChartHost", this) as Grid;
            // The chart is created lazily, and its lifetime drives the three callbacks:
            // CreateChart adds it to the host, LoadChart builds the updater, and DestroyChart
            // tears everything down.
            _chart = new LazyLightningChart(this, CreateChart, DestroyChart, LoadChart, false);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            CalculateChartArea();
        }

        private void CalculateChartArea()
        {
            // Margins are subtracted from the control size, e.g. width 400 with left 50 and right
            // 10 gives a 340-wide area at x 50. The value is clamped at 0 because Rect throws on a
            // negative width or height.
            var width = Math.Max(0, ActualWidth - ChartMargin.Left - ChartMargin.Right);
            var height = Math.Max(0, ActualHeight - ChartMargin.Top - ChartMargin.Bottom);
            ChartScreenArea = new Rect(ChartMargin.Left, ChartMargin.Top, width, height);
            ChartScreenAreaChanged?.Invoke(this, new ChartScreenAreaEventArgs(ChartScreenArea));
        }

        /// <summary>
        /// Installed as the updater's ZoomChange callback, so zooming in sets AutoAdjustRange false
        /// and returning to the minimum zoom sets it true again.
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
        }

        private void DestroyChart(Arction.Wpf.Charting.LightningChart chart)
        {
            // The profile subscription is released before the updater is disposed because its
            // callbacks call into _visualUpdater.
            UnhookProfiles();
            if (_visualUpdater != null)
            {
                // Handlers are detached so the disposed updater no longer calls back into this
                // control.
                _visualUpdater.ViewXYMarginChanged -= OnViewXYMarginChanged;
                _visualUpdater.DataBoundsChanged -= OnDataBoundsChanged;
                _visualUpdater.VisibleBoundsChanged -= OnVisibleBoundsChanged;
                _visualUpdater.ChartSizeChanged -= OnChartSizeChanged;
                _visualUpdater.Dispose();
                _visualUpdater = null;
            }
            // This resets ChartMargin and the plot area derived from it, not the control's own Margin.
            ChartMargin = new Thickness();
            // Recomputing with a zero margin makes ChartScreenArea cover the whole control and
            // notifies listeners of the change.
            CalculateChartArea();
            _chartHost.Children.Remove(chart);
        }

        private ChartBounds GetFixedBounds()
        {
            // Built fresh from the current four range properties on each call; any of them may be
            // null.
            return new ChartBounds(MinX, MaxX, MinY, MaxY);
        }

        private void LoadChart(Arction.Wpf.Charting.LightningChart chart)
        {
            // Disposes any earlier updater before replacing it, so only one updater drives the
            // chart.
            _visualUpdater?.Dispose();
            _visualUpdater = new ProfileDisplayLightningChartVisualUpdater(chart)
            {
                ZoomChange = CheckAutoRange
            };

            // Settings are applied only after the updater signals Loaded, and on the UI scheduler,
            // because the handler reads dependency properties that WPF ties to the dispatcher
            // thread.
            _visualUpdater.Loaded.
                ObserveOnUIScheduler().
                Subscribe(_ =>
            {
                // DestroyChart may have cleared the updater before the Loaded signal is handled,
                // in which case nothing is applied.
                if (_visualUpdater == null)
                {
                    return;
                }
                // All settings go in between Suspend and Resume. Bounds and fit mode are set
                // before the profiles are attached, and the auto-range flag is set after them.
                _visualUpdater.Suspend();
                _visualUpdater.SetAutoScale(ScaleToData);
                _visualUpdater.SetXAxisText(SPResource.PositionIn + " (" + PositionUnits + ")");
                _visualUpdater.SetYAxisText(SPResource.IntensityIn + " (" + IntensityUnits + ")");
                _visualUpdater.SetFixedBounds(GetFixedBounds());
                _visualUpdater.SetFitMode(FitMode);
                // SetProfiles did nothing while the updater was null, so this is where the current
                // list is actually attached.
                SetProfiles(Profiles);
                _visualUpdater.SetAutoRange(AutoAdjustRange);
                _visualUpdater.Resume();

                // Events are hooked only after Resume, and the current values are copied once
                // below, because changes made before subscribing are not reported.
                _visualUpdater.ViewXYMarginChanged += OnViewXYMarginChanged;
                _visualUpdater.DataBoundsChanged += OnDataBoundsChanged;
                _visualUpdater.VisibleBoundsChanged += OnVisibleBoundsChanged;
                _visualUpdater.ChartSizeChanged += OnChartSizeChanged;
                ChartDataBounds = _visualUpdater.DataBounds;
                ChartVisibleBounds = _visualUpdater.VisibleBounds;
                ChartMargin = _visualUpdater.ViewXYMargin;
                CalculateChartArea();
            });
        }

        /// <summary>
        /// Only the size changed, so the area is recomputed from the existing ChartMargin.
        /// </summary>
        private void OnChartSizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalculateChartArea();
        }

        private void OnDataBoundsChanged(object sender, ChartBoundsEventArgs e)
        {
            ChartDataBounds = e.Bounds;
            ChartDataBoundsChanged?.Invoke(this, e);
        }

        /// <summary>
        /// These static callbacks use a null-conditional call: before the chart loads they do
        /// nothing, and LoadChart later reads the stored property values.
        /// </summary>
        private static void OnFitModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ProfilesControl control)
            {
                control._visualUpdater?.SetFitMode((ProfileFitMode) e.NewValue);
            }
        }

        private static void OnFixedRangePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ProfilesControl control)
            {
                control._visualUpdater?.SetFixedBounds(control.GetFixedBounds());
            }
        }

        private static void OnIntensityUnitsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ProfilesControl control)
            {
                // Uses the same label format as LoadChart; both places must change together.
                control._visualUpdater?.SetYAxisText(SPResource.IntensityIn + " (" + (string)e.NewValue + ")");
            }
        }

        private static void OnPositionUnitsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ProfilesControl control)
            {
                control._visualUpdater?.SetXAxisText(SPResource.PositionIn + " (" + (string) e.NewValue + ")");
            }
        }

        private static void OnScaleToDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ProfilesControl control)
            {
                control._visualUpdater?.SetAutoScale((bool) e.NewValue);
            }
        }

        private void OnViewXYMarginChanged(object sender, ChartMarginEventArgs e)
        {
            // The margin is stored and announced before the area is recomputed, so
            // ChartScreenAreaChanged follows ChartMarginChanged and sees the new margin.
            ChartMargin = e.Margin;
            ChartMarginChanged?.Invoke(this, e);
            CalculateChartArea();
        }

        private void OnVisibleBoundsChanged(object sender, ChartBoundsEventArgs e)
        {
            ChartVisibleBounds = e.Bounds;
            ChartVisibleBoundsChanged?.Invoke(this, e);
        }

        private void SetAutoAdjustRange(bool autoAdjust)
        {
            _visualUpdater?.SetAutoRange(autoAdjust);
        }

        /// <summary>
        /// The previous list is always unhooked first, so at most one list is attached. A null list
        /// or a missing updater leaves nothing attached.
        /// </summary>
        private void SetProfiles(IReadOnlyList<ProfileSeries> profiles)
        {
            UnhookProfiles();
            if (profiles != null && _visualUpdater != null)
            {
                // ForEveryReadOnlyItem is given callbacks that add and remove series on the
                // updater; the IDisposable it returns is kept so the link can be cut later.
                _profilesSubscription = profiles.ForEveryReadOnlyItem(p =>
                {
                    _visualUpdater.AddProfile(p);
                }, p =>
                {
                    _visualUpdater.RemoveProfile(p);
                });
            }
        }

        /// <summary>
        /// Safe to call repeatedly; it disposes and clears the subscription, if any.
        /// </summary>
        private void UnhookProfiles()
        {
            _profilesSubscription?.Dispose();
            _profilesSubscription = null;
        }

        /// <summary>
        /// Owns the chart's lifetime; Dispose forwards to it.
        /// </summary>
        private LazyLightningChart _chart;
        private Grid _chartHost;
        /// <summary>
        /// Link between the Profiles list and the updater, or null when no list is attached.
        /// </summary>
        private IDisposable _profilesSubscription;
        /// <summary>
        /// Null whenever no chart is loaded; every member that uses it checks for null first,
        /// except the Loaded handler after its guard.
        /// </summary>
        private ProfileDisplayLightningChartVisualUpdater _visualUpdater;
    }
}

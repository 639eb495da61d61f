/*
 * Hosts a lazily created LightningChart and passes this control's dependency-property values,
 * discs and selection to a CarouselChartVisualUpdater built for that chart. OnApplyTemplate finds
 * the PART_ChartHost grid and gives LazyLightningChart three callbacks: CreateChart, LoadChart and
 * DestroyChart. LoadChart makes a new updater. When the updater signals Loaded, the handler
 * applies every current setting to it, along with the discs queued while no updater existed. Until
 * then, property changes are only stored on the control and discs wait in _pendingDiscs. Each
 * property callback forwards its value straight away when an updater exists. A streamer assigned
 * to CarouselStreamer gets this control as its carousel, and its translate functions are kept here
 * so they can be replayed later.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Arction.Wpf.Charting;
using EvsaLix.Extensions;
using EvsaLix.UI;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// Acts as the ICarousel that a streamer pushes discs into, and as the IImageExportable that
    /// the 3-D beam display view model exports from.
    /// </summary>
    public sealed class CarouselControl : Control, ICarousel, IImageExportable, IDisposable
    {
        public static readonly DependencyProperty CarouselStreamerProperty;

        public static readonly DependencyProperty SelectedPaletteProperty;
        /// <summary>
        /// Holds each AddDiscs batch, with its callback, that arrives while _visualUpdater is null;
        /// LoadChart's Loaded handler empties it into the new updater.
        /// </summary>
        private readonly ConcurrentQueue<Tuple<IEnumerable<CarouselDisc>, Action<CarouselDisc>>> _pendingDiscs =
            new ConcurrentQueue<Tuple<IEnumerable<CarouselDisc>, Action<CarouselDisc>>>();

        public static readonly DependencyProperty BeamWidthUnitsProperty;

        public static readonly DependencyProperty ZLocationUnitsProperty;
        public static readonly DependencyProperty ZOrientationProperty;
        public static readonly DependencyProperty ZReversedProperty;

        public static readonly DependencyProperty XAxisVisibilityProperty;
        public static readonly DependencyProperty YAxisVisibilityProperty;
        public static readonly DependencyProperty ZAxisVisibilityProperty;

        private LazyLightningChart _chart;
        private Grid _chartHost;

        /// <summary>
        /// Kept so LoadChart can hand the current streamer's function to an updater created after
        /// the streamer was set; null when no streamer is attached.
        /// </summary>
        private Func<double, double> _streamerTranslateWidthFunc;

        private Func<double, double> _streamerTranslateZDistanceFunc;

        /// <summary>
        /// Null before LoadChart runs and again after DestroyChart. Forwarding calls use ?. so they
        /// do nothing in that window; only AddDiscs queues its input instead.
        /// </summary>
        private CarouselChartVisualUpdater _visualUpdater;

        static CarouselControl()
        {
            CarouselStreamerProperty = DependencyProperty.Register(nameof(CarouselStreamer), typeof(ICarouselStreamer),
                typeof(CarouselControl), new PropertyMetadata(null, OnCarouselStreamerChanged));

            SelectedPaletteProperty =
                DependencyProperty.Register(nameof(SelectedPalette), typeof(ColorPaletteType), typeof(CarouselControl),
                    new PropertyMetadata(ColorPaletteType.PaintedCopper, OnColorPaletteChanged));

            BeamWidthUnitsProperty = DependencyProperty.Register(nameof(BeamWidthUnits), typeof(string),
                typeof(CarouselControl), new PropertyMetadata(string.Empty, OnBeamWidthUnitsChanged));

            ZLocationUnitsProperty = DependencyProperty.Register(nameof(ZLocationUnits), typeof(string),
                typeof(CarouselControl), new PropertyMetadata(string.Empty, OnZLocationUnitsChanged));
            ZOrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation),
                typeof(CarouselControl), new PropertyMetadata(Orientation.Horizontal, OnZOrientationChanged));
            ZReversedProperty = DependencyProperty.Register("ZReversed", typeof(bool), typeof(CarouselControl),
                new PropertyMetadata(true, OnZReversedChanged));

            XAxisVisibilityProperty = DependencyProperty.Register("XAxisVisibility", typeof(bool),
                typeof(CarouselControl), new PropertyMetadata(true, OnXAxisVisbilityChanged));
            YAxisVisibilityProperty = DependencyProperty.Register("YAxisVisibility", typeof(bool),
                typeof(CarouselControl), new PropertyMetadata(true, OnYAxisVisbilityChanged));
            ZAxisVisibilityProperty = DependencyProperty.Register("ZAxisVisibility", typeof(bool),
                typeof(CarouselControl), new PropertyMetadata(true, OnZAxisVisbilityChanged));

            // Makes the control take its template from the style keyed by its own type;
            // OnApplyTemplate expects a Grid named PART_ChartHost in that template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CarouselControl),
                new FrameworkPropertyMetadata(typeof(CarouselControl)));
        }

        public CarouselControl()
        {
            // Lets a ThreeDimensionalBeamDisplayViewModel that becomes the DataContext reach this
            // control for image export.
            DataContextChanged += DataContextChanges;
        }

        public string BeamWidthUnits
        {
            get => (string) GetValue(BeamWidthUnitsProperty);
            set => SetValue(BeamWidthUnitsProperty, value);
        }

        public string ZLocationUnits
        {
            get => (string) GetValue(ZLocationUnitsProperty);
            set => SetValue(ZLocationUnitsProperty, value);
        }

        public ColorPaletteType SelectedPalette
        {
            get => (ColorPaletteType) GetValue(SelectedPaletteProperty);
            set => SetValue(SelectedPaletteProperty, value);
        }

        public ICarouselStreamer CarouselStreamer
        {
            get => (ICarouselStreamer) GetValue(CarouselStreamerProperty);
            set => SetValue(CarouselStreamerProperty, value);
        }

        public Orientation ZOrientation
        {
            get => (Orientation) GetValue(ZOrientationProperty);
            set => SetValue(ZOrientationProperty, value);
        }

        public bool ZReversed
        {
            get => (bool) GetValue(ZReversedProperty);
            set => SetValue(ZReversedProperty, value);
        }

        public bool XAxisVisbility
        {
            get => (bool) GetValue(XAxisVisibilityProperty);
            set => SetValue(XAxisVisibilityProperty, value);
        }

        public bool YAxisVisbility
        {
            get => (bool) GetValue(YAxisVisibilityProperty);
            set => SetValue(YAxisVisibilityProperty, value);
        }

        public bool ZAxisVisbility
        {
            get => (bool) GetValue(ZAxisVisibilityProperty);
            set => SetValue(ZAxisVisibilityProperty, value);
        }

        public void ClearDiscs()
        {
            _visualUpdater?.ClearDiscs();
        }

        /// <summary>
        /// Size comes from options when given, otherwise from the rendered size, truncated to int
        /// (640.7 becomes 640). The method waits until an updater exists and its Loaded stream
        /// yields a value, then renders through GetImage.
        /// </summary>
        public async Task<BitmapSource> ExportImage(DisplayExportOptions options)
        {
            var width = (int) (options?.Size?.Width ?? ActualWidth);
            var height = (int) (options?.Size?.Height ?? ActualHeight);
            await AsyncSpinWait.SpinUntil(() => _visualUpdater != null).ConfigureAwait(false);
            await _visualUpdater.Loaded.FirstAsync();
            return await _visualUpdater.GetImage(width, height, options.Dpi).ConfigureAwait(false);
        }

        /// <summary>
        /// Null or empty batches are dropped. afterAdd travels with its batch whether the batch
        /// goes to the updater now or to the queue.
        /// </summary>
        public void AddDiscs(IEnumerable<CarouselDisc> discs, Action<CarouselDisc> afterAdd)
        {
            if (discs == null || discs.IsEmpty())
            {
                return;
            }

            if (_visualUpdater != null)
            {
                _visualUpdater.AddDiscs(discs, afterAdd);
            }
            else
            {
                _pendingDiscs.Enqueue(Tuple.Create(discs, afterAdd));
            }
        }

        public void UpdateExcludedZLocations(IEnumerable<double> hiddenZLocations, IEnumerable<double> autoHiddenZLocations)
        {
            _visualUpdater?.UpdateHiddenZLocations(hiddenZLocations, autoHiddenZLocations);
        }

        public void SelectDisc(CarouselDiscInfo discInfo)
        {
            _visualUpdater?.UpdateSelectedDisc(discInfo);
        }

        /// <summary>
        /// Disposes only the chart wrapper, and does nothing if OnApplyTemplate has not run.
        /// </summary>
        public void Dispose()
        {
            _chart?.Dispose();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as cast gives null if the template has no Grid under that name.
            _chartHost = Template.FindName("PART_ChartHost", this) as Grid;

            // The wrapper gets the three callbacks below and decides when each one runs.
            _chart = new LazyLightningChart(
                this,
                CreateChart,
                DestroyChart,
                LoadChart);
        }

        private void CreateChart(LightningChart chart)
        {
            _chartHost.Children.Add(chart);
            // Places the chart in row 1 of the host grid.
            Grid.SetRow(chart, 1);
        }

        private void DestroyChart(LightningChart chart)
        {
            // The updater is disposed and cleared before the chart leaves the tree, so later
            // property changes find no updater and are only stored.
            _visualUpdater?.Dispose();
            _visualUpdater = null;

            _chartHost.Children.Remove(chart);
            _chart = null;
        }

        private void LoadChart(LightningChart chart)
        {
            // Disposes any previous updater so that only the one built for this chart receives
            // settings.
            _visualUpdater?.Dispose();
            _visualUpdater = new CarouselChartVisualUpdater(chart);
            // Handled on the dispatcher because the dependency-property getters below must run on
            // the UI thread. Suspend and Resume bracket the full replay of settings and queued
            // discs, so the updater receives them as one batch.
            _visualUpdater.Loaded.ObserveOnDispatcher().Subscribe(_ =>
            {
                _visualUpdater?.Suspend();
                _visualUpdater?.SetColorPaletteType(SelectedPalette);
                _visualUpdater?.SetTranslateWidthAction(_streamerTranslateWidthFunc);
                _visualUpdater?.SetTranslateZLocationAction(_streamerTranslateZDistanceFunc);
                _visualUpdater?.SetBeamWidthUnits(BeamWidthUnits);
                _visualUpdater?.SetZLocationUnits(ZLocationUnits);
                _visualUpdater?.SetZOrientation(ZOrientation);
                _visualUpdater?.SetZReversed(ZReversed);
                _visualUpdater?.SetXAxisVisbility(XAxisVisbility);
                _visualUpdater?.SetYAxisVisbility(YAxisVisbility);
                _visualUpdater?.SetZAxisVisbility(ZAxisVisbility);
                // Queued batches are handed over in the order AddDiscs queued them, each with its
                // own afterAdd.
                _pendingDiscs.DequeueExisting().ForEach(pd =>
                {
                    _visualUpdater.AddDiscs(pd.Item1, pd.Item2);
                });
                _visualUpdater?.Resume();
            });
        }

        /// <summary>
        /// Like the other property callbacks, this forwards the value read back from the control;
        /// with no updater, LoadChart's replay applies it later.
        /// </summary>
        private static void OnBeamWidthUnitsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CarouselControl control)
            {
                control._visualUpdater?.SetBeamWidthUnits(control.BeamWidthUnits);
            }
        }

        private static void OnCarouselStreamerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is CarouselControl control))
            {
                return;
            }

            // The old streamer is detached before the new one attaches, so only the current
            // streamer is bound to this control.
            if (e.OldValue is ICarouselStreamer oldStreamer)
            {
                oldStreamer.AttachToCarousel(null);
            }

            if (e.NewValue is ICarouselStreamer newStreamer)
            {
                newStreamer.AttachToCarousel(control);
            }

            // Setting the streamer to null also clears both cached translate functions and the
            // updater's copies of them.
            control.SetTranslateZLocationAction(e.NewValue is ICarouselStreamer n ? n.TranslateZDistanceFunc : null);
            control.SetTranslateWidthAction(e.NewValue is ICarouselStreamer n1 ? n1.TranslateWidthFunc : null);
        }

        private void DataContextChanges(object sender, DependencyPropertyChangedEventArgs e)
        {
            (e.OldValue as ThreeDimensionalBeamDisplayViewModel)?.AttachExportable(null);
            (e.NewValue as ThreeDimensionalBeamDisplayViewModel)?.AttachExportable(this);
        }

        private static void OnColorPaletteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CarouselControl control)
            {
                control._visualUpdater?.SetColorPaletteType(control.SelectedPalette);
            }
        }

        private static void OnZLocationUnitsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CarouselControl control)
            {
                control._visualUpdater?.SetZLocationUnits(control.ZLocationUnits);
            }
        }

        private static void OnZOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CarouselControl control)
            {
                control._visualUpdater?.SetZOrientation(control.ZOrientation);
            }
        }

        private static void OnZReversedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CarouselControl control)
            {
                control._visualUpdater?.SetZReversed(control.ZReversed);
            }
        }

        /// <summary>
        /// Stores the function for LoadChart to replay and forwards it at once if an updater
        /// already exists.
        /// </summary>
        private void SetTranslateWidthAction(Func<double, double> streamerTranslateWidthFunc)
        {
            _streamerTranslateWidthFunc = streamerTranslateWidthFunc;
            _visualUpdater?.SetTranslateWidthAction(streamerTranslateWidthFunc);
        }

        private void SetTranslateZLocationAction(Func<double, double> streamerTranslateZDistanceFunc)
        {
            _streamerTranslateZDistanceFunc = streamerTranslateZDistanceFunc;
            _visualUpdater?.SetTranslateZLocationAction(streamerTranslateZDistanceFunc);
        }

        private static void OnXAxisVisbilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CarouselControl control)
            {
                control._visualUpdater?.SetXAxisVisbility(control.XAxisVisbility);
            }
        }

        private static void OnYAxisVisbilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CarouselControl control)
            {
                control._visualUpdater?.SetYAxisVisbility(control.YAxisVisbility);
            }
        }

        private static void OnZAxisVisbilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CarouselControl control)
            {
                control._visualUpdater?.SetZAxisVisbility(control.ZAxisVisbility);
            }
        }
    }
}

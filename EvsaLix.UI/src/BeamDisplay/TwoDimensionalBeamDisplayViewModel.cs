/*
 * Holds the state behind a two-dimensional beam image view and pushes frames from an adapter to
 * whichever display is attached. While activated, it subscribes to the adapter: incoming frames
 * are parked in LastReceivedFrame, and each processing-finished signal promotes that frame to
 * CurrentFrame, streams it and resumes overlay change notifications. Cursor and mouse positions
 * from the view pass through one-slot channels and are translated into adapter coordinates.
 * Overlays are kept in an identifier map for lookups and in an observable collection for binding.
 * The selected palette is kept in step with the shared settings in both directions.
 */
using EvsaLix.Profiling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using EvsaLix.Buffers;
using EvsaLix.Extensions;
using EvsaLix.Interfaces;
using EvsaLix.UI.Adapters;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using DynamicData.Binding;
using ReactiveUI;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// Base for concrete 2D displays: a subclass supplies Name and can override the palette list,
    /// frame processing, parameter building, mouse handling and the observable that decides when to
    /// subscribe to the adapter.
    /// </summary>
    public abstract class TwoDimensionalBeamDisplayViewModel<T>
        : ViewModelBase, IVisibleAware, IBeamDisplayPositionNotifiable, IBeamDisplayImageStreamer, IBeamDisplayOverlayable
        where T : IBeamDisplayAdapter
    {
        #region Fields

        /// <summary>
        /// One-slot channel whose single consumer forwards the newest cursor override to the
        /// adapter; older queued values are dropped.
        /// </summary>
        private readonly SingleConsumerChannel<Point?> _cursorPositionChannel;
        /// <summary>
        /// Identifier lookup for every added overlay; it is the source checked by all overlay
        /// methods, while _overlays is what the view binds to.
        /// </summary>
        private readonly Dictionary<BeamDisplayOverlayIdentifier, BeamDisplayOverlay> _mappedOverlays;
        private readonly SingleConsumerChannel<Point?> _mousePositionChannel;
        private readonly ObservableCollectionExtended<BeamDisplayOverlay> _overlays;

        private int _colorPaletteOffset;
        private CursorMode _cursorMode;
        private Point? _cursorPosition;
        private ITwoDimensionalBeamDisplay? _display;
        private bool _isVisible;
        private Point? _mousePosition;
        private OptionDescriptor<ColorPaletteType> _selectedPalette;
        /// <summary>
        /// Adapter subscriptions for the current subscribed period; null while unsubscribed or
        /// deactivated.
        /// </summary>
        private CompositeAsyncDisposable? _subscriptions;
        private double _zoomLevel;
        private double _zoomMultiplier;
        private DisplayAdapterEventSource? _log;

        #endregion Fields

        #region Constructors

        protected TwoDimensionalBeamDisplayViewModel(T beamDisplayAdapter,
            IBeamDisplaySettings beamDisplaySettings)
        {
            Adapter = beamDisplayAdapter;
            _mappedOverlays = new Dictionary<BeamDisplayOverlayIdentifier, BeamDisplayOverlay>();
            _overlays = new ObservableCollectionExtended<BeamDisplayOverlay>();
            // Capacity 1 with DropOldest keeps only the latest position, so a burst of writes
            // collapses to its last value when the consumer lags.
            _cursorPositionChannel = SingleConsumerChannel.CreateBounded<Point?>(new BoundedChannelOptions(1)
            {
                FullMode = BoundedChannelFullMode.DropOldest,
                SingleReader = true,
                SingleWriter = true,
            }, (p, _) => UpdateCursorPosition(p)).DisposeWith(this);
            _mousePositionChannel = SingleConsumerChannel.CreateBounded<Point?>(new BoundedChannelOptions(1)
            {
                FullMode = BoundedChannelFullMode.DropOldest,
                SingleReader = true,
                SingleWriter = true,
            }, (p, _) => UpdateMousePosition(p)).DisposeWith(this);
            // Palette options must exist before the settings subscription runs, because that
            // subscription immediately indexes into PaletteOptions.
            ConfigurePalettes(beamDisplaySettings);
            ZoomMultiplier = 3;

            // Subscription to the adapter happens only while the view model is activated;
            // deactivation disposes what EnableDisplay registered.
            this.WhenActivated(EnableDisplay);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the beam display adapter
        /// </summary>
        protected IBeamDisplayAdapter Adapter { get; }

        /// <summary>
        /// Newest frame reported by the adapter, not yet promoted; it becomes CurrentFrame when
        /// processing finishes or on a restream.
        /// </summary>
        public FrameDisplay? LastReceivedFrame { get; private set; }

        /// <summary>
        /// Frame most recently handed to processing and streamed to the display.
        /// </summary>
        public FrameDisplay? CurrentFrame { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating the color offset of the current palette
        /// </summary>
        public int ColorPaletteOffset
        {
            get => _colorPaletteOffset;
            private set => UpdateProperty(ref _colorPaletteOffset, value);
        }

        /// <summary>
        /// Gets the list of color palette options
        /// </summary>
        public IReadOnlyList<OptionDescriptor<ColorPaletteType>> PaletteOptions { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating the selected color palette
        /// </summary>
        public OptionDescriptor<ColorPaletteType>? SelectedPalette
        {
            get => _selectedPalette;
            set => UpdateProperty(ref _selectedPalette, value);
        }

        /// <summary>
        /// Gets or sets a value indicating the position of the cursor
        /// </summary>
        public Point? CursorPosition
        {
            get => _cursorPosition;
            private set => UpdateProperty(ref _cursorPosition, value);
        }

        /// <summary>
        /// Gets or sets a value indicating the cursor mode
        /// </summary>
        public CursorMode CursorMode
        {
            get => _cursorMode;
            set => UpdateProperty(ref _cursorMode, value);
        }

        /// <summary>
        /// Gets a value indicating the list of overlays
        /// </summary>
        public IReadOnlyList<BeamDisplayOverlay> Overlays => _overlays;

        /// <summary>
        /// Gets or sets a value indicating the 2d display multiplier value
        /// </summary>
        public double ZoomMultiplier
        {
            get => _zoomMultiplier;
            set => UpdateProperty(ref _zoomMultiplier, value);
        }

        /// <summary>
        /// Gets or sets a value indicating the zoom level on the 2d display
        /// </summary>
        public double ZoomLevel
        {
            get => _zoomLevel;
            set => UpdateProperty(ref _zoomLevel, value);
        }

        /// <summary>
        /// Gets or sets a value indicating the mouse position
        /// </summary>
        public Point? MousePosition
        {
            get => _mousePosition;
            set => UpdateProperty(ref _mousePosition, value);
        }

        /// <summary>
        /// Gets the name of the 2D display
        /// </summary>
        public abstract string Name { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Replaces any attached display and restreams on the thread pool so the new display shows
        /// the current frame right away; the task is not awaited.
        /// </summary>
        public void Attach(ITwoDimensionalBeamDisplay? display)
        {
            _display = display;

            Task.Run(ReStreamCurrentFrame).Forget();
        }

        public void Detach(ITwoDimensionalBeamDisplay? display)
        {
            // Detach clears only the same instance, so detaching an older display after a newer
            // one is attached leaves the newer one in place.
            if (ReferenceEquals(_display, display))
            {
                _display = null;
            }
        }

        /// <summary>
        /// Adds an overlay to the 2d beam display
        /// </summary>
        /// <param name="overlay">The overlay</param>
        public void AddOverlay(BeamDisplayOverlay overlay)
        {
            // A duplicate identifier is ignored; the first overlay registered under it stays.
            if (!_mappedOverlays.ContainsKey(overlay.Identifier))
            {
                _mappedOverlays.Add(overlay.Identifier, overlay);
                // The bound collection is changed through the UI dispatcher, while the lookup map
                // is updated on the caller's thread.
                UserInterfaceTask.Invoke(() => _overlays.Add(overlay));
            }
        }

        /// <summary>
        /// Hides the overlay
        /// </summary>
        /// <param name="identifier">The overlay identifier</param>
        public void HideOverlay(BeamDisplayOverlayIdentifier identifier)
        {
            if (_mappedOverlays.TryGetValue(identifier, out var overlay))
            {
                overlay.IsVisible = false;
            }
        }

        /// <summary>
        /// Removes the overlay from the collection and the display
        /// </summary>
        /// <param name="identifier">The overlay identifier</param>
        public void RemoveOverlayByName(BeamDisplayOverlayIdentifier identifier)
        {
            if (_mappedOverlays.ContainsKey(identifier))
            {
                // Removes the overlay from the bound collection, then drops the map entry.
                UserInterfaceTask.Invoke(() => _overlays.Remove(_mappedOverlays[identifier]));
                _mappedOverlays.Remove(identifier);
            }
        }

        /// <summary>
        /// Sets the color of the overlay
        /// </summary>
        /// <param name="identifier">The overlay identifier</param>
        /// <param name="color">The color</param>
        public void SetOverlayColor(BeamDisplayOverlayIdentifier identifier, Color color)
        {
            if (_mappedOverlays.TryGetValue(identifier, out var overlay))
            {
                overlay.StrokeColor = color;
            }
        }

        /// <summary>
        /// Sets the stoke thickness on the overlay
        /// </summary>
        /// <param name="identifier">The overlay identifier</param>
        /// <param name="thickness">The stroke thickness</param>
        public void SetOverlayStrokeThickness(BeamDisplayOverlayIdentifier identifier, double thickness)
        {
            if (_mappedOverlays.TryGetValue(identifier, out var overlay))
            {
                overlay.StrokeThickness = thickness;
            }
        }

        /// <summary>
        /// Shows the overlay
        /// </summary>
        /// <param name="identifier">The overlay identifier</param>
        public void ShowOverlay(BeamDisplayOverlayIdentifier identifier)
        {
            if (_mappedOverlays.TryGetValue(identifier, out var overlay))
            {
                overlay.IsVisible = true;
            }
        }

        /// <summary>
        /// Updates the <see cref="BeamDisplayApertureOverlay" />
        /// </summary>
        /// <param name="identifier">The overlay identifier</param>
        /// <param name="updateAction">The update action</param>
        public void UpdateApertureOverlay(BeamDisplayOverlayIdentifier identifier,
            Action<BeamDisplayApertureOverlay> updateAction)
        {
            if (_mappedOverlays.TryGetValue(identifier, out var overlay))
            {
                // Direct cast: if the identifier maps to an overlay of another type this throws
                // InvalidCastException; an unknown identifier does nothing.
                updateAction((BeamDisplayApertureOverlay)overlay);
            }
        }

        /// <summary>
        /// Updates the <see cref="BeamDisplayLineOverlay" />
        /// </summary>
        /// <param name="identifier">The overlay identifier</param>
        /// <param name="updateAction">The update action</param>
        public void UpdateLineOverlay(BeamDisplayOverlayIdentifier identifier, Action<BeamDisplayLineOverlay> updateAction)
        {
            if (_mappedOverlays.TryGetValue(identifier, out var overlay))
            {
                updateAction((BeamDisplayLineOverlay)overlay);
            }
        }

        /// <summary>
        /// Updates the <see cref="BeamDisplayMultiPointOverlay" />
        /// </summary>
        /// <param name="identifier">The overlay identifier</param>
        /// <param name="updateAction">The update action</param>
        public void UpdateMultiPointOverlay(BeamDisplayOverlayIdentifier identifier, Action<BeamDisplayMultiPointOverlay> updateAction)
        {
            if (_mappedOverlays.TryGetValue(identifier, out var overlay))
            {
                updateAction((BeamDisplayMultiPointOverlay)overlay);
            }
        }

        /// <summary>
        /// Updates the <see cref="BeamDisplayPathOverlay" />
        /// </summary>
        /// <param name="identifier">The overlay identifier</param>
        /// <param name="updateAction">The update action</param>
        public void UpdatePathOverlay(BeamDisplayOverlayIdentifier identifier, Action<BeamDisplayPathOverlay> updateAction)
        {
            if (_mappedOverlays.TryGetValue(identifier, out var overlay))
            {
                updateAction((BeamDisplayPathOverlay)overlay);
            }
        }

        /// <summary>
        /// Updates the <see cref="BeamDisplayPolylineOverlay" />
        /// </summary>
        /// <param name="identifier">The overlay identifier</param>
        /// <param name="updateAction">The update action</param>
        public void UpdatePolylineOverlay(BeamDisplayOverlayIdentifier identifier, Action<BeamDisplayPolylineOverlay> updateAction)
        {
            if (_mappedOverlays.TryGetValue(identifier, out var overlay))
            {
                updateAction((BeamDisplayPolylineOverlay)overlay);
            }
        }

        /// <summary>
        /// Called with a view-space point to override the adapter's cursor, or null to clear the
        /// override.
        /// </summary>
        public void HandleCursorOverridePosition(Point? position)
        {
            try
            {
                // Writing only queues the point; the channel consumer translates it and calls the
                // adapter. ObjectDisposedException, raised once the channel is disposed with the
                // view model, is swallowed so late input is ignored.
                _cursorPositionChannel.TryWrite(position);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Updates mouse position
        /// </summary>
        /// <param name="position">The mouse position</param>
        public void HandleMousePosition(Point? position)
        {
            try
            {
                // Same queuing as the cursor path; the newest mouse point wins if several arrive
                // before the consumer runs.
                _mousePositionChannel.TryWrite(position);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        #endregion Methods

        #region IVisibleAware Implementation

        /// <summary>
        /// WhenAnyValue also emits the current value on subscription, so listeners learn the
        /// present visibility before any change.
        /// </summary>
        public IObservable<bool> VisibleChange => this.WhenAnyValue(x => x.IsVisible);

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // Skips notification when the value is unchanged.
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                NotifyOfPropertyChange();
            }
        }

        #endregion IVisibleAware Implementation

        #region IBeamDisplayImageStreamer Implementation

        /// <summary>
        /// Gets the beam display parameters
        /// </summary>
        /// <returns>The <see cref="BeamDisplayParameters" /></returns>
        public BeamDisplayParameters GetBeamDisplayParameters() => GetBeamDisplayParameters(CurrentFrame);

        /// <summary>
        /// Restreams the current frame to the display
        /// </summary>
        public void ReStreamCurrentFrame()
        {
            // Refreshes the cursor from the adapter, translated into view coordinates.
            CursorPosition = Adapter.TranslateToView(Adapter.CursorPosition);
            // Prefers the processed frame; falls back to the last received one only if nothing was
            // processed yet. For example, with CurrentFrame A and LastReceivedFrame B, both end as
            // A; with CurrentFrame null and LastReceivedFrame B, both become B.
            FrameDisplay? frame = CurrentFrame ?? LastReceivedFrame;
            SetLastReceivedFrame(frame);
            // Runs the same promotion, streaming and overlay resume used after a live frame.
            OnProcessingFinished();
        }

        #endregion IBeamDisplayImageStreamer Implementation

        #region Protected Methods

        /// <summary>
        /// Builds the list of palette options
        /// </summary>
        /// <returns>The <see cref="IReadOnlyList{T}" /></returns>
        protected virtual IReadOnlyList<OptionDescriptor<ColorPaletteType>> BuildPaletteOptions()
        {
            // Four options; the first entry is the fallback when the settings name a palette not
            // in this list.
            var paletteOptions = new ObservableCollectionExtended<OptionDescriptor<ColorPaletteType>>
            {
                new(ColorPaletteType.Rainbow, SPResource.OSIRainbow),
                new(ColorPaletteType.Fire, SPResource.Fire),
                new(ColorPaletteType.Ice, SPResource.Ice),
                new(ColorPaletteType.Water, SPResource.Green)
            };
            return paletteOptions;
        }

        /// <summary>
        /// Hook after a frame is promoted; hasFrame is false when CurrentFrame is null. An override
        /// that does not call base stops frames reaching the display.
        /// </summary>
        protected virtual void FinishProcessing(bool hasFrame)
        {
            StreamCurrentFrameToDisplay();
        }

        /// <summary>
        /// Gets the beam display parameters
        /// </summary>
        /// <returns>The <see cref="BeamDisplayParameters" /></returns>
        protected virtual BeamDisplayParameters GetBeamDisplayParameters(FrameDisplay? frame)
        {
            // A missing frame or one without data yields BeamDisplayParameters.Empty rather than
            // throwing.
            if (frame is null || !frame.HasData)
            {
                return BeamDisplayParameters.Empty;
            }

            // The value range spans 0 to int.MaxValue; the frame's own offset is carried over.
            return new BeamDisplayParameters(frame.GetData(), frame.Width, frame.Height, frame.TimeStamp, Adapter)
            {
                MinValue = 0,
                MaxValue = int.MaxValue,
                Offset = frame.Offset
            };
        }

        /// <summary>
        /// The pattern match always succeeds, so the result is 2 when ZoomLevel is below 1,
        /// otherwise the larger of ZoomLevel/preferredSize and preferredSize, rounded up and capped
        /// at maxSize. For example, zoom 40, preferred 4, max 8 gives 10 capped to 8; zoom 8 gives
        /// max(2, 4) = 4; zoom 0.5 gives 2.
        /// </summary>
        protected double GetScaledStroke(int preferredSize, int maxSize) =>
            Math.Min(Math.Ceiling(Math.Max(ZoomLevel / preferredSize, preferredSize)), maxSize) is var scaledStroke &&
            ZoomLevel < 1
                ? 2
                : scaledStroke;

        /// <summary>
        /// Hook for subclasses; receives the mouse point already translated into adapter
        /// coordinates, or null.
        /// </summary>
        protected virtual void ProcessMousePosition(Point? point)
        {
        }

        /// <summary>
        /// Updates the stroke size for all the overlays.
        /// </summary>
        /// <param name="stroke">The stroke.</param>
        protected void UpdateOverlayStroke(double stroke)
        {
            // Iterates a snapshot of the map values; only multi-point, polyline and line overlays
            // get the new thickness, other overlay types keep theirs.
            foreach (var overlay in _mappedOverlays.Values.ToList())
            {
                if (overlay is BeamDisplayMultiPointOverlay multipoint)
                {
                    multipoint.StrokeThickness = stroke;
                }

                if (overlay is BeamDisplayPolylineOverlay polyline)
                {
                    polyline.StrokeThickness = stroke;
                }

                if (overlay is BeamDisplayLineOverlay line)
                {
                    line.StrokeThickness = stroke;
                }
            }
        }

        #endregion Protected Methods

        #region Private Methods

        private void ConfigurePalettes(IBeamDisplaySettings beamDisplaySettings)
        {
            PaletteOptions = BuildPaletteOptions();

            // Settings drive the selection: the current palette is applied immediately, and an
            // unknown palette falls back to the first option, which throws if an override returns
            // an empty list.
            beamDisplaySettings
                .ColorPaletteTypeChange
                .StartWith(beamDisplaySettings.ColorPaletteType)
                .Subscribe(palette =>
                    SelectedPalette = PaletteOptions.FirstOrDefault(p => p.Option == palette) ?? PaletteOptions[0])
                .DisposeWith(this);
            // The reverse direction: a non-null user selection is written back to the settings.
            this.WhenAnyValue(x => x.SelectedPalette)
                .Where(p => p is not null)
                .Select(p => p.Option)
                .Subscribe(beamDisplaySettings.ChangeColorPalette)
                .DisposeWith(this);
        }

        /// <summary>
        /// Default emits true once, so the adapter is subscribed as soon as the view model is
        /// activated; overrides can toggle subscription by emitting true and false.
        /// </summary>
        protected virtual IObservable<bool> GetSubscribeObservable()
        {
            return Observable.Return(true);
        }

        public bool IsSubscribed { get; private set; }

        private async Task EnableDisplay(CompositeAsyncDisposable disposables)
        {
            // DistinctUntilChanged stops repeated values from subscribing or unsubscribing twice
            // in a row, and Synchronize serializes emissions from different threads.
            GetSubscribeObservable()
                .DistinctUntilChanged()
                .Synchronize()
                .SubscribeAsync(subscribe)
                .DisposeWith(disposables);

            // On deactivation any live adapter subscriptions are disposed as well, even if the
            // observable never emitted false.
            await disposables.AddDisposable(AsyncDisposable.Create(this, async x =>
            {
                if (x._subscriptions is not null)
                {
                    await x._subscriptions.DisposeAsync().ConfigureAwait(false);
                    x._subscriptions = null;
                }
            })).ConfigureAwait(false);
        }

        private void OnProcessingFinished()
        {
            // Promotes the received frame before FinishProcessing, so overrides and streaming see
            // the new CurrentFrame.
            CurrentFrame = LastReceivedFrame;
            FinishProcessing(CurrentFrame is not null);
            ResumeOverlayUpdates();
        }

        private void ResumeOverlayUpdates()
        {
            // Resumes overlay change notifications on the UI thread without waiting for it to
            // finish.
            UserInterfaceTask.InvokeAsync(() => Overlays.ForEach(o => o.ResumeChangeNotifications()))
                .Forget();
        }

        private void SetLastReceivedFrame(FrameDisplay? frame)
        {
            LastReceivedFrame = frame;
        }

        private void StreamCurrentFrameToDisplay()
        {
            try
            {
                // Begin and End bracket the streaming call for profiling; they run even when no
                // display is attached.
                _log?.Begin();
                // Nothing is streamed while no display is attached; the frame is still kept and
                // sent on the next Attach.
                _display?.StreamToDisplay(GetBeamDisplayParameters(CurrentFrame));
            }
            catch (Exception ex)
            {
                // Streaming errors are logged and not rethrown, so one bad frame does not break
                // the adapter's processing subscription.
                Logger?.Error(ex, "Unable to stream the frame to the 2D display");
            }
            finally
            {
                _log?.End();
            }
        }

        private void SuspendOverlayUpdates()
        {
            Overlays.ForEach(o => o.SuspendChangeNotifications());
        }

        private Task UpdateCursorPosition(Point? point)
        {
            try
            {
                // A view-space point is converted into adapter coordinates; null clears the
                // adapter's cursor override.
                Adapter.OverrideCursorPosition(point is {} p ? Adapter.TranslateFromView(p) : null);
            }
            catch (ObjectDisposedException)
            {
            }

            // Work is synchronous; the completed task satisfies the channel consumer's signature.
            return Task.CompletedTask;
        }

        private Task UpdateMousePosition(Point? point)
        {
            try
            {
                // MousePosition is stored in adapter coordinates, not the view coordinates that
                // arrived.
                Point? translatedPoint = point is {} p ? Adapter.TranslateFromView(p) : null;
                MousePosition = translatedPoint;
                ProcessMousePosition(translatedPoint);
            }
            catch (ObjectDisposedException)
            {
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Emission handler: true opens a fresh set of adapter subscriptions, false tears the
        /// current set down.
        /// </summary>
        private async Task subscribe(bool subscribe)
        {
            if (subscribe)
            {
                var subscriptions = new CompositeAsyncDisposable();

                // The adapter subscription is awaited before the event handlers are attached.
                await Adapter.Subscribe().ConfigureAwait(false);

                // Registered first so that disposing the set also unsubscribes from the adapter.
                await subscriptions.AddDisposable(AsyncDisposable.Create(Adapter, async c =>
                {
                    await c.Unsubscribe().ConfigureAwait(false);
                })).ConfigureAwait(false);

                Adapter
                    .CursorPositionChanged
                    .Subscribe(p => CursorPosition = Adapter.TranslateToView(p))
                    .DisposeWith(subscriptions);
                // New frames are only parked here; they reach the display when ProcessingFinished
                // fires.
                Adapter
                    .FrameChanged
                    .Subscribe(SetLastReceivedFrame)
                    .DisposeWith(subscriptions);
                Adapter
                    .ProcessingFinished
                    .Subscribe(_ => OnProcessingFinished())
                    .DisposeWith(subscriptions);

                // Seeds the last frame from the adapter before restreaming. This lets a newly
                // subscribed view show the adapter's current frame without waiting for the next
                // ProcessingFinished; the seed takes the place of a frame an earlier subscription
                // left.
                SetLastReceivedFrame(Adapter.CurrentFrame);
                // If the adapter has no current frame, LastReceivedFrame is now null but
                // CurrentFrame keeps the earlier frame, which the restream then reuses. For
                // example, adapter frame null and CurrentFrame A leaves A shown.
                CurrentFrame = LastReceivedFrame ?? CurrentFrame;
                ReStreamCurrentFrame();
                // A profiling source per subscription, named after the concrete type and disposed
                // with the subscription set.
                _log = DisplayEventSource.Log.NewDisplayAdapterEventSource(GetType().Name).DisposeWith(subscriptions);

                // Published only after setup completes, so deactivation sees either the full set
                // or none.
                _subscriptions = subscriptions;
                IsSubscribed = true;
            }
            else
            {
                // The field is cleared before the await, so the deactivation cleanup finds null
                // and does not dispose the same set a second time.
                var disposables = _subscriptions;
                _subscriptions = null;
                if (disposables is not null)
                {
                    await disposables.DisposeAsync().ConfigureAwait(false);
                }

                IsSubscribed = false;
            }
        }

        #endregion Private Methods
    }
}

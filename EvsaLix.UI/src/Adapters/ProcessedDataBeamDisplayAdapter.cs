/*
 * Receives processed data from a data flow while subscribed, turns each item into a FrameDisplay
 * through the subclass's CreateFrameDisplay, and publishes the new frame, its offset and a
 * finished signal through subjects. Subscribe and Unsubscribe go through a SubscribableHelper that
 * calls HandleSubscribe and HandleUnsubscribe, which create the SerialItem once, register the
 * subclass's extra subscriptions, and register this adapter with the flow. Each incoming item is
 * borrowed and passed to _lastData.UpdateItem with a callback that runs GenerateDisplay, and
 * Invalidate re-runs that display on the held item. Frame pixel arrays are rented from the shared
 * ArrayPool, and the previous array goes back once a new one has been handed out.
 * GetIntensityAtPosition reads CurrentFrame to report raw intensity plus translated energy and
 * coordinates.
 */
using System;
using System.Buffers;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using EvsaLix.Extensions;
using EvsaLix.Profiling;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI.BeamDisplay;

namespace EvsaLix.UI.Adapters
{
    public abstract class ProcessedDataBeamDisplayAdapter : AsyncDisposableBase, IBeamDisplayAdapter, IProcessedDataHandler
    {
        private readonly Subject<BeamDisplayApertureOverlay>
            _autoApertureChanged;

        private readonly Subject<Point> _cursorPositionChanged;
        private readonly Subject<int> _dataSubtractionOffsetChanged;
        private readonly Subject<FrameDisplay> _frameChanged;
        private readonly Subject<bool> _isCursorEnabledChanged;

        private readonly Subject<BeamDisplayApertureOverlay>
            _manualApertureChanged;

        private readonly Lazy<IPETranslator> _peTranslator;
        private readonly IProcessedDataFlow _processedDataFlow;
        private readonly Subject<Unit> _processingFinished;
        private readonly SubscribableHelper _subscribableHelper;
        private readonly Lazy<ILengthTranslator> _xCoordTranslator;
        private readonly Lazy<ILengthTranslator> _yCoordTranslator;

        /// <summary>
        /// Pool array backing the current frame's pixels; it is replaced whenever
        /// CreateFrameDisplay calls the allocate callback, and the array it replaces is returned to
        /// the pool in GenerateDisplay.
        /// </summary>
        private int[] _inUseBuffer;

        /// <summary>
        /// Null until the first HandleSubscribe, then kept for the adapter's lifetime (disposed
        /// with it), so resubscribing reuses it and Invalidate can redraw the last item.
        /// </summary>
        private SerialItem<IProcessedData> _lastData;
        private CompositeAsyncDisposable _subscribedDisposables;
        /// <summary>
        /// The subclass calls allocate with two dimensions whose product sets the rented length,
        /// e.g. (480, 640) rents at least 307200 ints; ArrayPool may return a longer array, so only
        /// the first product entries are meaningful.
        /// </summary>
        protected abstract Task<FrameDisplay> CreateFrameDisplay(IProcessedData data, Func<(int, int), int[]> allocate);

        protected ProcessedDataBeamDisplayAdapter(IProcessedDataFlow processedDataFlow,
            ITranslationProvider translationProvider)
        {
            _processedDataFlow = processedDataFlow ?? throw new ArgumentNullException(nameof(processedDataFlow));
            _subscribableHelper =
                new SubscribableHelper(() => HandleSubscribe(), () => HandleUnsubscribe()).DisposeWith(this);
            _frameChanged = new Subject<FrameDisplay>().DisposeWith(this);
            FrameChanged = _frameChanged;
            _processingFinished = new Subject<Unit>().DisposeWith(this);
            ProcessingFinished = _processingFinished;
            _cursorPositionChanged = new Subject<Point>().DisposeWith(this);
            CursorPositionChanged = _cursorPositionChanged;
            _isCursorEnabledChanged = new Subject<bool>().DisposeWith(this);
            IsCursorEnabledChange = _isCursorEnabledChanged;
            _dataSubtractionOffsetChanged = new Subject<int>().DisposeWith(this);
            DataSubtractionOffsetChanged = _dataSubtractionOffsetChanged;
            _manualApertureChanged = new Subject<BeamDisplayApertureOverlay>().DisposeWith(this);
            ManualApertureChanged = _manualApertureChanged;
            _autoApertureChanged = new Subject<BeamDisplayApertureOverlay>().DisposeWith(this);
            AutoApertureChanged = _autoApertureChanged;

            // Translators are resolved on first use, so the provider is only queried once
            // intensity, energy or coordinates are actually requested.
            _peTranslator = new Lazy<IPETranslator>(() => translationProvider.GetTranslator<IPETranslator>(ResultType.PE));
            _xCoordTranslator = new Lazy<ILengthTranslator>(() => translationProvider.GetTranslator<ILengthTranslator>(ResultType.CoordinateX));
            _yCoordTranslator = new Lazy<ILengthTranslator>(() => translationProvider.GetTranslator<ILengthTranslator>(ResultType.CoordinateY));
        }

        #region IBeamDisplayAdapter

        public Sequence Sequence { get; } = ProcessedDataHandlingSequences.Display;
        public IObservable<bool> IsSubscribedChange => _subscribableHelper.IsSubscribedChange;
        public bool IsSubscribed => _subscribableHelper.IsSubscribed;

        /// <summary>
        /// The next delegate is not invoked here; the returned task completes when the display for
        /// this item has been handled.
        /// </summary>
        public ValueTask HandleData(IProcessedData processedData, ProcessedDataHandlerDelegate next)
        {
            return new ValueTask(HandleProcessedData(processedData));
        }

        public Task Subscribe()
        {
            return _subscribableHelper.Subscribe();
        }

        public Task Unsubscribe()
        {
            return _subscribableHelper.Unsubscribe();
        }

        /// <summary>
        /// The synchronous ISubscribable members block on the async versions through
        /// AsyncHelper.RunSync.
        /// </summary>
        void ISubscribable.Subscribe()
        {
            AsyncHelper.RunSync(() => Subscribe());
        }

        void ISubscribable.Unsubscribe()
        {
            AsyncHelper.RunSync(() => Unsubscribe());
        }

        public IObservable<FrameDisplay> FrameChanged { get; }

        public FrameDisplay CurrentFrame { get; private set; }

        public IObservable<Point> CursorPositionChanged { get; }
        public Point CursorPosition { get; private set; }
        public IObservable<int> DataSubtractionOffsetChanged { get; }
        public IObservable<BeamDisplayApertureOverlay> ManualApertureChanged { get; }
        public IObservable<BeamDisplayApertureOverlay> AutoApertureChanged { get; }

        public IObservable<Unit> ProcessingFinished { get; }
        public IObservable<bool> IsCursorEnabledChange { get; }
        public bool IsCursorEnabled { get; private set; }

        /// <summary>
        /// Returns Empty for a null position, a missing frame or frame data, or a NaN or infinite
        /// coordinate. Otherwise the scene point is shifted into view space, clamped into the frame
        /// and read row-major: (-3, 10.2) on a 640-wide frame becomes view (-2.5, 10.7), x clamps
        /// to 0, y truncates to 10, giving index 10 * 640 + 0 = 6400.
        /// </summary>
        public PositionalIntensity GetIntensityAtPosition(Point? position)
        {
            if (!position.HasValue)
            {
                return PositionalIntensity.Empty;
            }

            var frame = CurrentFrame;
            var frameData = frame?.GetData();

            if (frameData is null)
            {
                return PositionalIntensity.Empty;
            }

            var sceneLocation = position.Value;

            if (double.IsNaN(sceneLocation.Y) || double.IsInfinity(sceneLocation.Y) ||
                double.IsNaN(sceneLocation.X) || double.IsInfinity(sceneLocation.X))
            {
                return PositionalIntensity.Empty;
            }

            var viewLocation = TranslateToView(sceneLocation);
            // Clamping happens before the int cast, so the index stays inside Width * Height even
            // for points outside the frame; the cast truncates toward zero.
            var y = (int)Math.Min(Math.Max(viewLocation.Y, 0), frame.Height - 1);
            var x = (int)Math.Min(Math.Max(viewLocation.X, 0), frame.Width - 1);

            var pixelIntensity = frameData[y * frame.Width + x];
            var pixelEnergy = _peTranslator.Value.Translate(pixelIntensity);
            // Coordinates are translated from the unshifted scene location, not from the view
            // location used to pick the pixel.
            var translatedCoordinate = TranslateCoordinate(new Point(sceneLocation.X, sceneLocation.Y));

            return new PositionalIntensity(sceneLocation, translatedCoordinate, GetCoordinateUnits(),
                pixelIntensity, pixelEnergy, _peTranslator.Value.Units);
        }

        /// <summary>
        /// A null value leaves the cursor position unchanged and raises nothing.
        /// </summary>
        public void OverrideCursorPosition(Point? value)
        {
            if (value.HasValue)
            {
                UpdateCursorPosition(value.Value);
            }
        }

        /// <summary>
        /// TranslateFromView and TranslateToView undo each other by shifting half a pixel on each
        /// axis: (2, 3) maps to view (2.5, 3.5) and back.
        /// </summary>
        public virtual Point TranslateFromView(Point point)
        {
            return new Point(point.X - 0.5, point.Y - 0.5);
        }

        public virtual Point TranslateToView(Point point)
        {
            return new Point(point.X + 0.5, point.Y + 0.5);
        }

        public IPETranslator Translator => _peTranslator.Value;

        /// <summary>
        /// Intentionally does nothing in this base class.
        /// </summary>
        public void SetCursorTracking(CrosshairTracking tracking)
        {
        }

        #endregion

        #region private
        /// <summary>
        /// The allocate callback records the array it replaces, and that array is returned only
        /// after CreateFrameDisplay has finished; if allocate is never called, nothing is returned
        /// and _inUseBuffer is kept. CurrentFrame is set before any notification, so subscribers
        /// reading it see the new frame, and notifications go out in the order offset, frame,
        /// finished.
        /// </summary>
        private async Task GenerateDisplay(IProcessedData processedData)
        {
            int[] bufferToReturn = null;
            var frame = await CreateFrameDisplay(processedData, size =>
            {
                bufferToReturn = _inUseBuffer;
                _inUseBuffer = ArrayPool<int>.Shared.Rent(size.Item1 * size.Item2);
                return _inUseBuffer;
            }).ConfigureAwait(false);

            if (bufferToReturn is object)
            {
                ArrayPool<int>.Shared.Return(bufferToReturn);
            }

            CurrentFrame = frame;
            _dataSubtractionOffsetChanged.OnNext(frame.Offset);
            _frameChanged.OnNext(frame);
            _processingFinished.OnNext(Unit.Default);
        }

        private async Task HandleProcessedData(IProcessedData processedData)
        {
            // clone the passed object (i.e. borrow this), so that it can be returned
            // to the pool without impacting this task.
            await _lastData.UpdateItem(processedData.Borrow(), async pd => {
                await GenerateDisplay(pd).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Subclass subscriptions are added before the flow subscription, so they are in place
        /// before the first item arrives; the flow subscription joins the same composite so that
        /// one dispose removes everything.
        /// </summary>
        private async Task HandleSubscribe()
        {
            if (_lastData == null)
            {
                _lastData = await new SerialItem<IProcessedData>().DisposeAsyncWith(this).ConfigureAwait(false);
            }

            _subscribedDisposables = new CompositeAsyncDisposable();
            await AddSubscriptions(_subscribedDisposables).ConfigureAwait(false);
            var subscription = await _processedDataFlow.Subscribe(this).ConfigureAwait(false);
            await _subscribedDisposables.AddDisposable(subscription).ConfigureAwait(false);
        }

        private async Task HandleUnsubscribe()
        {
            // The null check and reset make a repeated or early unsubscribe a no-op.
            if (_subscribedDisposables is object)
            {
                await _subscribedDisposables.DisposeAsync().ConfigureAwait(false);
                _subscribedDisposables = null;
            }
        }

        /// <summary>
        /// Hook for subclasses to add their own subscriptions; each one added to the composite is
        /// disposed on unsubscribe.
        /// </summary>
        protected virtual Task AddSubscriptions(CompositeAsyncDisposable disposables)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The property is set before the notification so observers reading IsCursorEnabled see the
        /// new value; EnableCursor does the same.
        /// </summary>
        protected void DisableCursor()
        {
            IsCursorEnabled = false;
            _isCursorEnabledChanged.OnNext(false);
        }

        protected void EnableCursor()
        {
            IsCursorEnabled = true;
            _isCursorEnabledChanged.OnNext(true);
        }

        protected virtual string GetCoordinateUnits()
        {
            return _xCoordTranslator.Value.Units;
        }

        /// <summary>
        /// Runs on the thread pool without being awaited; LockItem supplies the currently held item
        /// to GenerateDisplay.
        /// </summary>
        protected void Invalidate()
        {
            // force a re-display of the last frame
            Task.Run(() => _lastData.LockItem(async i =>
            {
                await GenerateDisplay(i).ConfigureAwait(false);
            })).Forget();
        }

        /// <summary>
        /// Each axis is translated independently with its own length translator.
        /// </summary>
        protected virtual Point TranslateCoordinate(Point coordinate)
        {
            return new Point(_xCoordTranslator.Value.Translate(coordinate.X), _yCoordTranslator.Value.Translate(coordinate.Y));
        }

        protected void UpdateAutoAperture(BeamDisplayApertureOverlay apertureOverlay)
        {
            _autoApertureChanged.OnNext(apertureOverlay);
        }

        /// <summary>
        /// CursorPosition is updated before observers are notified, so they can read the new value.
        /// </summary>
        protected void UpdateCursorPosition(Point position)
        {
            CursorPosition = position;
            _cursorPositionChanged.OnNext(position);
        }

        protected void UpdateManualAperture(BeamDisplayApertureOverlay apertureOverlay)
        {
            _manualApertureChanged.OnNext(apertureOverlay);
        }

        #endregion
    }
}

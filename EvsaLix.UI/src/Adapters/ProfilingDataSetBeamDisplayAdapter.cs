/*
 * Turns incoming profiling data sets into displayable frames for a beam display and publishes
 * frame, cursor, aperture and cursor-enabled changes through Rx subjects. Subscribing creates the
 * SerialItem holder for the latest data set, lets a subclass add its own subscriptions, and then
 * subscribes a ProfilingDataSetCombiner, built from the processed-data and results flows, to this
 * handler. Unsubscribing disposes all of those together. Each data set passed to HandleData
 * reaches GenerateDisplay, which has the subclass's CreateFrameDisplay fill a pooled int buffer,
 * returns the previous buffer to the pool, stores the frame and then signals FrameChanged and
 * ProcessingFinished. GetIntensityAtPosition reads one pixel of the current frame and maps it and
 * the position through lazily resolved PE and X/Y translators.
 */
using System;
using System.Buffers;
using System.Windows;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EvsaLix.Extensions;
using EvsaLix.Profiling;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI.BeamDisplay;

namespace EvsaLix.UI.Adapters
{
    public abstract class ProfilingDataSetBeamDisplayAdapter : AsyncDisposableBase, IBeamDisplayAdapter, IProfilingDataSetHandler, IAsyncSubscribable, ISubscribable
    {
        private readonly Subject<BeamDisplayApertureOverlay> _autoApertureChanged;
        private readonly Subject<Point> _cursorPositionChanged;
        private readonly Subject<FrameDisplay> _frameChanged;
        private readonly Subject<bool> _isCursorEnabledChanged;
        private readonly Subject<BeamDisplayApertureOverlay> _manualApertureChanged;
        private readonly Lazy<IPETranslator> _peTranslator;
        private readonly IProcessedDataFlow _processedDataFlow;
        private readonly Subject<Unit> _processingFinished;
        private readonly IResultsFlow _resultsFlow;

        private readonly SubscribableHelper _subscribableHelper;
        private readonly Lazy<IXCoordTranslator> _xCoordTranslator;
        private readonly Lazy<IYCoordTranslator> _yCoordTranslator;
        /// <summary>
        /// Pooled array that backs the current frame's data. It stays rented while CurrentFrame may
        /// still read it, and goes back to the pool only once a newer frame has replaced it.
        /// </summary>
        private int[] _inUseBuffer;
        /// <summary>
        /// Created on the first subscribe and kept across unsubscribe and resubscribe. HandleData
        /// and Invalidate both use it, so both require Subscribe to have run first.
        /// </summary>
        private SerialItem<ProfilingDataSet> _lastData;
        /// <summary>
        /// Non-null only while subscribed; holds the subclass subscriptions, the combiner
        /// subscription and the combiner itself.
        /// </summary>
        private CompositeAsyncDisposable _subscribedDisposables;
        protected ProfilingDataSetBeamDisplayAdapter(IProcessedDataFlow processedDataFlow, IResultsFlow resultsFlow, ITranslationProvider translationProvider)
        {
            _processedDataFlow = processedDataFlow ?? throw new ArgumentNullException(nameof(processedDataFlow));
            _resultsFlow = resultsFlow ?? throw new ArgumentNullException(nameof(resultsFlow));

            // The helper invokes HandleSubscribe and HandleUnsubscribe; DisposeWith ties the
            // helper, and each subject below, to this adapter's disposal.
            _subscribableHelper = new SubscribableHelper(
                                                HandleSubscribe,
                                                HandleUnsubscribe
                                                ).DisposeWith(this);

            _frameChanged = new Subject<FrameDisplay>().DisposeWith(this);
            FrameChanged = _frameChanged;

            _processingFinished = new Subject<Unit>().DisposeWith(this);
            ProcessingFinished = _processingFinished;

            _cursorPositionChanged = new Subject<Point>().DisposeWith(this);
            CursorPositionChanged = _cursorPositionChanged;

            _isCursorEnabledChanged = new Subject<bool>().DisposeWith(this);
            IsCursorEnabledChange = _isCursorEnabledChanged;

            _manualApertureChanged = new Subject<BeamDisplayApertureOverlay>().DisposeWith(this);
            ManualApertureChanged = _manualApertureChanged;

            _autoApertureChanged = new Subject<BeamDisplayApertureOverlay>().DisposeWith(this);
            AutoApertureChanged = _autoApertureChanged;

            // Translators are resolved on first use only, so translationProvider is not touched,
            // or null-checked, during construction.
            _peTranslator = new Lazy<IPETranslator>(() =>
            {
                return translationProvider.GetTranslator<IPETranslator>(ResultType.PE);
            });

            _xCoordTranslator = new Lazy<IXCoordTranslator>(() =>
            {
                return translationProvider.GetTranslator<IXCoordTranslator>(ResultType.XCoord);
            });

            _yCoordTranslator = new Lazy<IYCoordTranslator>(() =>
            {
                return translationProvider.GetTranslator<IYCoordTranslator>(ResultType.YCoord);
            });
        }

        public Sequence Sequence { get; } = ProcessedDataHandlingSequences.Display;

        public IObservable<bool> IsSubscribedChange => _subscribableHelper.IsSubscribedChange;

        public bool IsSubscribed => _subscribableHelper.IsSubscribed;

        public Task Subscribe()
        {
            return _subscribableHelper.Subscribe();
        }

        public Task Unsubscribe()
        {
            return _subscribableHelper.Unsubscribe();
        }

        /// <summary>
        /// The synchronous interface members block on the async versions through
        /// AsyncHelper.RunSync.
        /// </summary>
        void ISubscribable.Subscribe()
        {
            AsyncHelper.RunSync(Subscribe);
        }

        void ISubscribable.Unsubscribe()
        {
            AsyncHelper.RunSync(Unsubscribe);
        }

        public IObservable<FrameDisplay> FrameChanged { get; }
        public FrameDisplay CurrentFrame { get; private set; }

        public IObservable<Point> CursorPositionChanged { get; }
        public Point CursorPosition { get; private set; }

        public IObservable<BeamDisplayApertureOverlay> ManualApertureChanged { get; }
        public IObservable<BeamDisplayApertureOverlay> AutoApertureChanged { get; }

        public IObservable<Unit> ProcessingFinished { get; }

        public IObservable<bool> IsCursorEnabledChange { get; }
        public bool IsCursorEnabled { get; private set; }

        /// <summary>
        /// Returns Empty for a null position, a missing frame or data, or a NaN or infinite
        /// coordinate. Example with a 640x480 frame and point (-3, 10.7): shifted to (-2.5, 11.2),
        /// clamped and truncated to x 0 and y 11, so the pixel index is 11*640+0 = 7040.
        /// </summary>
        public PositionalIntensity GetIntensityAtPosition(Point? position)
        {
            if (position == null)
            {
                return PositionalIntensity.Empty;
            }

            var currentFrame = CurrentFrame;
            var currentData = currentFrame?.GetData();
            if (currentData == null)
            {
                return PositionalIntensity.Empty;
            }

            var viewPosition = position.Value;
            if (double.IsNaN(viewPosition.Y) || double.IsInfinity(viewPosition.Y) || double.IsNaN(viewPosition.X) || double.IsInfinity(viewPosition.X))
            {
                return PositionalIntensity.Empty;
            }

            var translatedPosition = TranslateToView(viewPosition);

            var y = (int)Math.Min(Math.Max(translatedPosition.Y, 0), currentFrame.Height - 1);
            var x = (int)Math.Min(Math.Max(translatedPosition.X, 0), currentFrame.Width - 1);

            var intensity = currentData[y * currentFrame.Width + x];
            var translatedIntensity = TranslateIntensity((double)intensity, _peTranslator.Value);

            // The coordinates are translated from the unshifted input position, not from the
            // half-pixel-shifted one used for the pixel lookup.
            var translatedCoordinates = TranslateCoordinate(new Point(viewPosition.X, viewPosition.Y), _xCoordTranslator.Value, _yCoordTranslator.Value);
            return new PositionalIntensity(viewPosition, translatedCoordinates, GetCoordinateUnits(), intensity, translatedIntensity, _peTranslator.Value.Units);
        }

        protected virtual double TranslateIntensity(double intensity, IPETranslator translator)
        {
            return translator.Translate(intensity);
        }

        public void OverrideCursorPosition(Point? value)
        {
            if (value != null)
            {
                UpdateCursorPosition(value.Value);
            }
        }

        public void SetCursorTracking(CrosshairTracking tracking)
        {
        }

        /// <summary>
        /// Subtracts the half-pixel offset that TranslateToView adds, so each reverses the other.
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

        public ValueTask HandleData(ProfilingDataSet dataSet)
        {
            // Passes a borrowed data set to the SerialItem, which runs GenerateDisplay with it.
            return _lastData.UpdateItem(dataSet.Borrow(), async (data) => { await GenerateDisplay(data).ConfigureAwait(false); });
        }


        private async Task GenerateDisplay(ProfilingDataSet dataSet)
        {
            // The allocate callback records the previous buffer and rents a new one of at least
            // width*height ints, for example 307200 for 640x480. The old buffer is returned only
            // after CreateFrameDisplay completes. If the callback is never invoked, no buffer is
            // swapped or returned.
            int[] bufferToReturn = null;
            FrameDisplay currentFrame = default;
            {
                currentFrame = await CreateFrameDisplay(dataSet, (tuple) =>
                {
                    bufferToReturn = _inUseBuffer;
                    var (width, height) = tuple;
                    _inUseBuffer = ArrayPool<int>.Shared.Rent(width * height);
                    return _inUseBuffer;
                }).ConfigureAwait(false);
            }

            if (bufferToReturn != null)
            {
                ArrayPool<int>.Shared.Return(bufferToReturn);
            }

            // CurrentFrame is set before notifying, so subscribers that read it see the new frame.
            // ProcessingFinished always follows FrameChanged.
            CurrentFrame = currentFrame;
            _frameChanged.OnNext(currentFrame);
            _processingFinished.OnNext(Unit.Default);
        }

        /// <summary>
        /// Implementations get their pixel buffer by calling allocate with the frame size. The
        /// rented array may be longer than width*height.
        /// </summary>
        protected abstract Task<FrameDisplay> CreateFrameDisplay(ProfilingDataSet dataSet, Func<(int width, int height), int[]> allocate);

        /// <summary>
        /// Called during subscribe, before the combiner starts delivering data. Anything added here
        /// is disposed on unsubscribe.
        /// </summary>
        protected virtual Task AddSubscriptions(CompositeAsyncDisposable disposables)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// State is updated before the notification, so observers reading IsCursorEnabled agree
        /// with the pushed value.
        /// </summary>
        protected void DisableCursor()
        {
            IsCursorEnabled = false;
            _isCursorEnabledChanged.OnNext(IsCursorEnabled);
        }

        protected void EnableCursor()
        {
            IsCursorEnabled = true;
            _isCursorEnabledChanged.OnNext(IsCursorEnabled);
        }

        protected virtual string GetCoordinateUnits()
        {
            return _xCoordTranslator.Value.Units;
        }

        protected void Invalidate()
        {
            // Runs on the thread pool without being awaited, and re-renders the last data set
            // through LockItem.
            Task.Run(() => _lastData.LockItem(async (i) => await GenerateDisplay(i).ConfigureAwait(false))).Forget();
        }

        protected virtual Point TranslateCoordinate(Point coordinate,
            IXCoordTranslator xTranslator,
            IYCoordTranslator yTranslator)
        {
            return new Point(xTranslator.Translate(coordinate.X), yTranslator.Translate(coordinate.Y));
        }

        protected void UpdateAutoAperture(BeamDisplayApertureOverlay apertureOverlay)
        {
            _autoApertureChanged.OnNext(apertureOverlay);
        }

        protected void UpdateCursorPosition(Point position)
        {
            CursorPosition = position;
            _cursorPositionChanged.OnNext(position);
        }

        protected void UpdateManualAperture(BeamDisplayApertureOverlay apertureOverlay)
        {
            _manualApertureChanged.OnNext(apertureOverlay);
        }

        private async Task HandleSubscribe()
        {
            // The ?? keeps a single SerialItem across resubscriptions, and DisposeAsyncWith ties
            // it to this adapter's disposal.
            _lastData = _lastData ?? await new SerialItem<ProfilingDataSet>().DisposeAsyncWith(this).ConfigureAwait(false);
            _subscribedDisposables = new CompositeAsyncDisposable();
            await AddSubscriptions(_subscribedDisposables).ConfigureAwait(false);

            var combiner = new ProfilingDataSetCombiner(_processedDataFlow, _resultsFlow);
            // The combiner's subscription to this handler and the combiner itself both go into the
            // composite, so one DisposeAsync ends both.
            await (_subscribedDisposables.AddDisposable(await combiner.Subscribe(this).ConfigureAwait(false)).ConfigureAwait(false));
            await (_subscribedDisposables.AddDisposable(combiner).ConfigureAwait(false));
        }

        private async Task HandleUnsubscribe()
        {
            // The null check makes unsubscribing when not subscribed, or unsubscribing twice, a
            // no-op.
            if (_subscribedDisposables != null)
            {
                await _subscribedDisposables.DisposeAsync().ConfigureAwait(false);
                _subscribedDisposables = null;
            }
        }
    }
}

/*
 * Turns raw data into processed frames and fans those frames out to processed-data subscribers.
 * HandleData processes each raw item and adds the result to the wrapped frame buffer; subscribers
 * are not called from there, but from WhenCurrentFrameChanges, when the buffer reports a new
 * current frame. That handler borrows the frame, keeps it in _lastData and pushes it to every
 * subscriber. Subscribe uses the stored frame so that a late subscriber still gets the latest
 * frame. Most frame-buffer members are plain pass-throughs, while three buffer events are
 * re-raised with this engine as sender.
 */
using System;
using System.Threading.Tasks;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;

namespace EvsaLix.Profiling
{
	/// <summary>
	/// Processor Engine is a data handler that processes raw data and composes processed data.
	/// </summary>
	public class ProcessorEngine : AlwaysOnDataFlowSource<IProcessedDataHandler>, IProcessedDataFlow, IFrameBuffer, IProcessingRate, IRawDataHandler
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessorEngine"/> class.
		/// </summary>
		/// <param name="dataProcessor">The data processor.</param>
		/// <param name="frameBuffer">The frame buffer.</param>
		/// <param name="timerFactory">The timer factory.</param>
		/// <param name="appLogger">The application logger.</param>
		/// <exception cref="ArgumentNullException"><paramref name="dataProcessor"/> cannot be null.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="frameBuffer"/> cannot be null.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="appLogger"/> cannot be null.</exception>
		public ProcessorEngine(IRawDataProcessor dataProcessor, IFrameBuffer frameBuffer, ITimerFactory timerFactory, IAppLogger appLogger)
		{
			_appLogger = appLogger ?? throw new ArgumentNullException(nameof(appLogger));
			_dataProcessor = dataProcessor ?? throw new ArgumentNullException(nameof(dataProcessor));
			_frameBuffer = frameBuffer ?? throw new ArgumentNullException(nameof(frameBuffer));
			// The rate counter is advanced once per raw item in HandleData and read back by
			// GetProcessingRate.
			_rateCounter = new RateCounter(timerFactory);

			// These subscriptions connect buffer changes to the push path, so this engine reaches
			// subscribers only through these handlers.
			_frameBuffer.CurrentFrameChanged += WhenCurrentFrameChanges;
			_frameBuffer.BufferCountChanged += WhenBufferCountChanges;
			_frameBuffer.BufferClearChanged += WhenBufferClearChanges;
			// Holds the latest borrowed current frame, which is shared by the push path and by the
			// catch-up send in Subscribe.
			_lastData = new SerialItem<IProcessedData>();
		}

		#endregion Constructors

		#region DisposableBase Overrides

		/// <inheritdoc />
		protected override async ValueTask DisposeAsync(bool disposing)
		{
			if (disposing)
			{
				// Disposed before the base so the stored borrowed frame is released along with
				// this engine.
				await _lastData.DisposeAsync().ConfigureAwait(false);
			}

			await base.DisposeAsync(disposing).ConfigureAwait(false);
		}

		#endregion DisposableBase Overrides

		#region IFrameBuffer Members

		/// <inheritdoc/>
		public event AsyncEventHandler<FrameChangedEventArgs> CurrentFrameChanged;

		/// <inheritdoc/>
		public event AsyncEventHandler<BufferCountChangedEventArgs> BufferCountChanged;

		/// <inheritdoc/>
		public event AsyncEventHandler<BufferCountChangedEventArgs> BufferCapacityChanged
		{
			// Capacity changes are not re-raised: handlers attach straight to the frame buffer, so
			// the sender they see is the buffer, not this engine.
			add => _frameBuffer.BufferCapacityChanged += value;
			remove => _frameBuffer.BufferCapacityChanged -= value;
		}

		/// <inheritdoc/>
		public event AsyncEventHandler<BufferClearedEventArgs> BufferClearChanged;

		/// <inheritdoc/>
		public Task<FrameNumber> GetCurrentFrameNumber()
		{
			return _frameBuffer.GetCurrentFrameNumber();
		}

		/// <inheritdoc/>
		public Task GoToFrame(FrameNumber frameNumber)
		{
			return _frameBuffer.GoToFrame(frameNumber);
		}

		/// <inheritdoc/>
		public Task<FrameCount> GetBufferCount()
		{
			return _frameBuffer.GetBufferCount();
		}

		/// <inheritdoc/>
		public Task SetCapacity(FrameCount frameCount)
		{
			return _frameBuffer.SetCapacity(frameCount);
		}

		/// <inheritdoc/>
		public Task<FrameCount> GetCapacity()
		{
			return _frameBuffer.GetCapacity();
		}

		/// <inheritdoc/>
		public Task AccessFrame(FrameNumber frameNumber, ProcessedDataHandlerDelegate processedDataHandler)
		{
			return _frameBuffer.AccessFrame(frameNumber, processedDataHandler);
		}

		/// <inheritdoc/>
		public Task AddFrame(IProcessedData frame)
		{
			return _frameBuffer.AddFrame(frame);
		}

		/// <inheritdoc/>
		public Task Clear()
		{
			return _frameBuffer.Clear();
		}

		/// <inheritdoc />
		public IProcessedData GetCurrentFrame()
		{
			return _frameBuffer.GetCurrentFrame();
		}

		#endregion IFrameBuffer Members

		#region IProcessedDataFlow Members

		/// <inheritdoc />
		public async Task<IAsyncDisposable> Subscribe(IProcessedDataHandler handler)
		{
			// Creates a new holder only if the field is null, and ties its disposal to this
			// engine.
			_lastData ??= await new SerialItem<IProcessedData>().DisposeAsyncWith(this).ConfigureAwait(false);
			// The isolator disables a handler once its failures exceed 3, that is, on the fourth
			// failure. The initializer then records whether live data has already reached it.
			var wrappedHandler = new ProcessedDataHandlerInitializer(new ProcessedDataHandlerIsolator(handler, 3, _appLogger));
			// The handler is subscribed before the catch-up send so no frame pushed in between is
			// missed.
			var unsubscriber = await SubscribeHandler(wrappedHandler).ConfigureAwait(false);
			// The stored frame is sent only if the handler has not yet received live data, so a
			// push racing with subscription does not deliver a frame twice. If no frame is stored
			// yet, nothing is sent.
			await _lastData.LockItem(data => data == null ? new ValueTask() : wrappedHandler.TrySendLastData(data, ProcessedDataHandler.Empty)).ConfigureAwait(false);

			return unsubscriber;
		}

		#endregion IProcessedDataFlow Members

		#region IProcessingRate Members

		/// <inheritdoc/>
		public event EventHandler<RateChangeEventArgs> ProcessingRateChanged
		{
			add => _rateCounter.RateChanged += value;
			remove => _rateCounter.RateChanged -= value;
		}

		/// <inheritdoc/>
		public Task<Rate> GetProcessingRate()
		{
			// Returns an immediate snapshot of the one, three and five second rates.
			return Task.FromResult(new Rate(_rateCounter.OneSecondRate, _rateCounter.ThreeSecondRate, _rateCounter.FiveSecondRate));
		}

		#endregion IProcessingRate Members

		#region IRawDataHandler Members

		/// <inheritdoc/>
		public async ValueTask HandleData(IRawData rawData, RawDataHandlerDelegate next)
		{
			ProcessorEventSource.Log.ProcessingBegin();

			// The count is taken before processing, so items whose processing throws are still
			// counted.
			_rateCounter.Increment();
			var processedData = await _dataProcessor.Process(rawData).ConfigureAwait(false);

			ProcessorEventSource.Log.ProcessingEnd();

			// Subscribers receive this result only if the buffer raises CurrentFrameChanged for
			// it.
			await _frameBuffer.AddFrame(processedData).ConfigureAwait(false);
			// The original raw data, not the processed result, continues down the raw handler
			// chain.
			await next(rawData).ConfigureAwait(false);
		}

		#endregion IRawDataHandler Members

		#region Private Methods

		// Synchronization is not needed because frame buffer's are supposed to handle it.
		// CurrentFrameChanged is not synchronized and clients should be prepared to handle simultaneous events.
		private async void WhenCurrentFrameChanges(object sender, FrameChangedEventArgs e)
		{
			await e.HandleAsync(async () =>
			{
				// Borrowing gives the stored copy its own reference to the pooled buffers. If
				// there is no current frame the value is null, and the callback then skips the
				// push.
				await _lastData.UpdateItem(_frameBuffer.GetCurrentFrame()?.Borrow(), data => data == null ? new ValueTask() : PushDataAsync(data)).ConfigureAwait(false);

				// The event is re-raised with new args and this engine as sender. Waiting for its
				// handlers keeps the outer HandleAsync open until they finish.
				var args = new FrameChangedEventArgs(e.FrameNumber);
				CurrentFrameChanged?.Invoke(this, args);
				await args.WaitForHandlers().ConfigureAwait(false);
			}).ConfigureAwait(false);
		}

		// Synchronization is not needed because frame buffer's are supposed to handle it.
		// BufferCountChanged is not synchronized and clients should be prepared to handle simultaneous events.
		private async void WhenBufferCountChanges(object sender, BufferCountChangedEventArgs e)
		{
			await e.HandleAsync(async () =>
			{
				var args = new BufferCountChangedEventArgs(e.BufferCount);
				BufferCountChanged?.Invoke(this, args);
				await args.WaitForHandlers().ConfigureAwait(false);
			}).ConfigureAwait(false);
		}

		private async void WhenBufferClearChanges(object sender, BufferClearedEventArgs e)
		{
			await e.HandleAsync(async () =>
			{
				var args = new BufferClearedEventArgs();
				BufferClearChanged?.Invoke(this, args);
				await args.WaitForHandlers().ConfigureAwait(false);
			}).ConfigureAwait(false);
		}

		private async ValueTask PushDataAsync(IProcessedData processedData)
		{
			ProcessorEventSource.Log.ProcessedDataSendBegin();
			// Each subscriber gets an empty next delegate, so the push ends at that subscriber.
			await PushToHandlers(h => h.HandleData(processedData, ProcessedDataHandler.Empty)).ConfigureAwait(false);
			ProcessorEventSource.Log.ProcessedDataSendEnd();
		}

		#endregion Private Methods

		#region Private Fields

		private readonly IAppLogger _appLogger;
		private readonly IRawDataProcessor _dataProcessor;
		private readonly IFrameBuffer _frameBuffer;
		private SerialItem<IProcessedData> _lastData;
		private readonly RateCounter _rateCounter;

		#endregion Private Fields
	}
}

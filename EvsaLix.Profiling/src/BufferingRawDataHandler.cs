/*
 * Sits in the raw-data pipeline and decides, per call, whether data goes straight to the next
 * handler or is queued on a background channel. With DropOldest, the default, items go through a
 * channel that holds one item, so a newer item displaces an older one still waiting; with
 * ExtendBuffer they go through an unbounded channel; PassThrough skips queuing. Each channel is
 * created the first time its strategy is used, keeps running after the strategy changes, and is
 * disposed with the handler. ChangeStrategy raises StrategyChanged and waits for its handlers.
 */
using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using EvsaLix.Buffers;
using EvsaLix.Extensions;

namespace EvsaLix.Profiling
{
    public sealed class BufferingRawDataHandler
        : AsyncDisposableBase, IRawDataHandler, IRawDataBuffer
    {
        /// <summary>
        /// Pairs a borrowed raw-data handle with the next delegate so the channel consumer can
        /// finish the pipeline later.
        /// </summary>
        private readonly struct BufferedHandler : IDisposable
        {
            public BufferedHandler(IRawData rawData, RawDataHandlerDelegate next)
            {
                RawData = rawData;
                Next = next;
            }

            public IRawData RawData { get; }

            public RawDataHandlerDelegate Next { get; }

            /// <summary>
            /// This path records the item as both unbuffered and dropped before releasing the
            /// handle; the channel consumers instead release RawData themselves after handling,
            /// without recording a drop.
            /// </summary>
            public void Dispose()
            {
                ProcessorEventSource.Log.RawDataUnBuffered();
                ProcessorEventSource.Log.RawDataDropped();
                RawData.Dispose();
            }
        }

        private readonly CancellationTokenSource _cancellationTokenSource;
        private SingleConsumerChannel<BufferedHandler>? _bufferingChannel = null;
        private SingleConsumerChannel<BufferedHandler>? _dropChannel = null;
        private BufferingStrategy _strategy = BufferingStrategy.DropOldest;

        public event AsyncEventHandler<BufferingStrategyEventArgs>? StrategyChanged;

        public BufferingRawDataHandler()
        {
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public ValueTask HandleData(IRawData rawData, RawDataHandlerDelegate next)
        {
            ThrowIfDisposed();
            switch(_strategy)
            {
                case BufferingStrategy.PassThrough:
                    return next(rawData);
                case BufferingStrategy.ExtendBuffer:
                    if(_bufferingChannel == null) CreateBufferingChannel();
                    ProcessorEventSource.Log.RawDataBuffered();
                    // Borrow gives the queued item its own handle, which the consumer disposes
                    // once next completes, independent of the caller's handle.
                    return _bufferingChannel!.TryWriteAsync(new BufferedHandler(rawData.Borrow(), next), CancellationToken.None);
                case BufferingStrategy.DropOldest:
                    if(_dropChannel == null) CreateDropChannel();
                    ProcessorEventSource.Log.RawDataBuffered();
                    return _dropChannel!.TryWriteAsync(new BufferedHandler(rawData.Borrow(), next), CancellationToken.None);
                default:
                    // Any strategy value other than the three handled here is rejected.
                    throw new NotImplementedException();
            }
        }

        private void CreateBufferingChannel()
        {
            _bufferingChannel = SingleConsumerChannel.CreateUnbounded<BufferedHandler>(new UnboundedChannelOptions { SingleReader = true }, async (bufferedHandler, _) =>
            {
                try
                {
                    ProcessorEventSource.Log.RawDataUnBuffered();
                    await bufferedHandler.Next(bufferedHandler.RawData).ConfigureAwait(false);
                }
                finally
                {
                    bufferedHandler.RawData.Dispose();
                }
            }, _cancellationTokenSource.Token);
        }

        private void CreateDropChannel()
        {
            // Capacity 1 with DropOldest means the channel holds a single item: if A is still in
            // it when B is written, A is discarded and B is kept.
            _dropChannel = SingleConsumerChannel.CreateBounded<BufferedHandler>(new BoundedChannelOptions(1) { SingleReader = true, FullMode = BoundedChannelFullMode.DropOldest }, async (bufferedHandler, _) =>
            {
                try
                {
                    ProcessorEventSource.Log.RawDataUnBuffered();
                    await bufferedHandler.Next(bufferedHandler.RawData).ConfigureAwait(false);
                }
                finally
                {
                    bufferedHandler.RawData.Dispose();
                }
            }, _cancellationTokenSource.Token);
        }

        protected override async ValueTask DisposeAsync(bool disposing)
        {
            if (disposing)
            {
                // Channels are disposed before the cancellation source whose token they were
                // given, and base disposal runs last.
                if (_bufferingChannel != null) await _bufferingChannel.DisposeAsync().ConfigureAwait(false);
                if (_dropChannel != null) await _dropChannel.DisposeAsync().ConfigureAwait(false);
                _cancellationTokenSource.Dispose();
            }

            await base.DisposeAsync(disposing).ConfigureAwait(false);
        }

        #region IRawDataBuffer

        public async Task ChangeStrategy(BufferingStrategy strategy)
        {
            // Setting the same strategy again neither changes anything nor raises StrategyChanged.
            if (_strategy == strategy) return;
            _strategy = strategy;

            var sea = new BufferingStrategyEventArgs(_strategy);
            StrategyChanged?.Invoke(this, sea);
            await sea.WaitForHandlers(default).ConfigureAwait(false);
        }

        #endregion

        #region IRawDataBufferControl

        public Task<BufferingStrategy> GetStrategy()
        {
            return Task.FromResult(_strategy);
        }

        #endregion
    }
}

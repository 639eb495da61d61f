using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// A channel whose items are handed, in order, to one consumer running in the background.
    /// Items still queued when the channel is disposed are disposed, not consumed.
    /// </summary>
    public sealed class SingleConsumerChannel<T> : IAsyncDisposable, IDisposable
    {
        private readonly Channel<T> _channel;
        private readonly Func<T, CancellationToken, Task> _consumer;
        private readonly CancellationTokenSource _cancellation;
        private readonly Task _consumerTask;
        private int _disposed;

        internal SingleConsumerChannel(Channel<T> channel, Func<T, CancellationToken, Task> consumer, CancellationToken cancellationToken)
        {
            _channel = channel;
            _consumer = consumer ?? throw new ArgumentNullException(nameof(consumer));
            _cancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            _consumerTask = Task.Run(Consume);
        }

        /// <summary>
        /// Queues the item; throws <see cref="ObjectDisposedException"/> (after disposing the
        /// item) once the channel is disposed.
        /// </summary>
        public async ValueTask TryWriteAsync(T item, CancellationToken cancellationToken)
        {
            try
            {
                ThrowIfDisposed();
                await _channel.Writer.WriteAsync(item, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is ObjectDisposedException || exception is ChannelClosedException)
            {
                item.TryDispose();
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        /// <summary>
        /// Queues the item if the channel takes it without waiting.
        /// </summary>
        public bool TryWrite(T item)
        {
            ThrowIfDisposed();
            return _channel.Writer.TryWrite(item);
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
            _channel.Writer.TryComplete();
            _cancellation.Cancel();
        }

        public async ValueTask DisposeAsync()
        {
            Dispose();
            await _consumerTask.ConfigureAwait(false);
        }

        private void ThrowIfDisposed()
        {
            if (Volatile.Read(ref _disposed) != 0) throw new ObjectDisposedException(GetType().Name);
        }

        private async Task Consume()
        {
            var reader = _channel.Reader;
            var token = _cancellation.Token;
            try
            {
                while (await reader.WaitToReadAsync(token).ConfigureAwait(false))
                {
                    while (!token.IsCancellationRequested && reader.TryRead(out var item))
                    {
                        try
                        {
                            await _consumer(item, token).ConfigureAwait(false);
                        }
                        catch (Exception)
                        {
                            // A failing item must not stop the items after it; the consumer
                            // reports its own errors.
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                while (reader.TryRead(out var item)) item.TryDispose();
            }
        }
    }
}

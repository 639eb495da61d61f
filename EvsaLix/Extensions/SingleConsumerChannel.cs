using System;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// Creates channels read by one background consumer.
    /// </summary>
    public static class SingleConsumerChannel
    {
        /// <summary>
        /// A bounded channel; an item the full mode drops is disposed if it is disposable.
        /// </summary>
        public static SingleConsumerChannel<T> CreateBounded<T>(BoundedChannelOptions options, Func<T, CancellationToken, Task> consumer, CancellationToken cancellationToken = default) =>
            new SingleConsumerChannel<T>(Channel.CreateBounded<T>(options, item => item.TryDispose()), consumer, cancellationToken);

        public static SingleConsumerChannel<T> CreateUnbounded<T>(UnboundedChannelOptions options, Func<T, CancellationToken, Task> consumer, CancellationToken cancellationToken = default) =>
            new SingleConsumerChannel<T>(Channel.CreateUnbounded<T>(options), consumer, cancellationToken);
    }
}

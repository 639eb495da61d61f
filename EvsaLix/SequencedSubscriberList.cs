using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.Extensions;

namespace EvsaLix
{
    /// <summary>
    /// Subscribers grouped by their <see cref="Sequence"/> (see <see cref="ISequenceable"/>),
    /// groups in ascending order, each group in subscription order. Subscribing and unsubscribing
    /// wait until a running access has ended. A subscriber is disposed (if disposable) when it is
    /// unsubscribed or the list is disposed.
    /// </summary>
    public sealed class SequencedSubscriberList<T> : IAsyncDisposable where T : class
    {
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private readonly List<T> _subscribers = new List<T>();
        private IGrouping<Sequence, T>[] _groups = new IGrouping<Sequence, T>[0];
        private bool _disposed;

        /// <summary>
        /// Adds the subscriber; disposing the result removes it.
        /// </summary>
        public async Task<IAsyncDisposable> Subscribe(T subscriber)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            using (await _lock.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                if (_disposed) throw new ObjectDisposedException(GetType().Name);
                _subscribers.Add(subscriber);
                Regroup();
            }

            return new Subscription(this, subscriber);
        }

        /// <summary>
        /// Calls the subscribers one after another, in sequence.
        /// </summary>
        public async ValueTask AccessSubscribersInSequence(Func<T, ValueTask> action)
        {
            using (await _lock.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                foreach (var group in _groups)
                {
                    foreach (var subscriber in group)
                    {
                        await action(subscriber).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Hands the ordered groups to the action.
        /// </summary>
        public async ValueTask AccessSubscribers(Func<IEnumerable<IGrouping<Sequence, T>>, ValueTask> action)
        {
            using (await _lock.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                await action(_groups).ConfigureAwait(false);
            }
        }

        public async ValueTask DisposeAsync()
        {
            T[] subscribers;
            using (await _lock.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                if (_disposed) return;
                _disposed = true;
                subscribers = _subscribers.ToArray();
                _subscribers.Clear();
                Regroup();
            }

            subscribers.ForEach(s => s.TryDispose());
        }

        private async ValueTask Unsubscribe(T subscriber)
        {
            using (await _lock.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                if (!_subscribers.Remove(subscriber)) return;
                Regroup();
            }

            subscriber.TryDispose();
        }

        private void Regroup()
        {
            _groups = _subscribers.GroupBy(s => (s as ISequenceable)?.Sequence ?? Sequence.Last).OrderBy(g => g.Key).ToArray();
        }

        private sealed class Subscription : IAsyncDisposable
        {
            private SequencedSubscriberList<T> _list;
            private readonly T _subscriber;

            public Subscription(SequencedSubscriberList<T> list, T subscriber)
            {
                _list = list;
                _subscriber = subscriber;
            }

            public ValueTask DisposeAsync() => Interlocked.Exchange(ref _list, null)?.Unsubscribe(_subscriber) ?? default;
        }
    }
}

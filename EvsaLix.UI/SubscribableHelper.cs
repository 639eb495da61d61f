using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.Extensions;

namespace EvsaLix.UI
{
    /// <summary>
    /// Keeps the subscribed state of an <see cref="IAsyncSubscribable"/>: runs the subscribe action
    /// only when unsubscribed and the unsubscribe action only when subscribed, one call at a time.
    /// </summary>
    public sealed class SubscribableHelper : IDisposable
    {
        private readonly Subject<bool> _isSubscribedChange = new Subject<bool>();
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private readonly Func<Task> _subscribe;
        private readonly Func<Task> _unsubscribe;
        private volatile bool _isSubscribed;

        public SubscribableHelper(Func<Task> subscribe, Func<Task> unsubscribe)
        {
            _subscribe = subscribe ?? throw new ArgumentNullException(nameof(subscribe));
            _unsubscribe = unsubscribe ?? throw new ArgumentNullException(nameof(unsubscribe));
        }

        public bool IsSubscribed => _isSubscribed;

        /// <summary>
        /// Pushes the subscribed state each time it changes.
        /// </summary>
        public IObservable<bool> IsSubscribedChange => _isSubscribedChange;

        public async Task Subscribe()
        {
            using (await _lock.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                if (_isSubscribed)
                {
                    return;
                }

                await _subscribe().ConfigureAwait(false);
                _isSubscribed = true;
                _isSubscribedChange.OnNext(true);
            }
        }

        public async Task Unsubscribe()
        {
            using (await _lock.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                if (!_isSubscribed)
                {
                    return;
                }

                await _unsubscribe().ConfigureAwait(false);
                _isSubscribed = false;
                _isSubscribedChange.OnNext(false);
            }
        }

        public void Dispose()
        {
            _isSubscribedChange.OnCompleted();
            _isSubscribedChange.Dispose();
        }
    }
}

using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.Extensions;

namespace EvsaLix.UI.Adapters
{
    /// <summary>
    /// Runs an owner's subscribe and unsubscribe work one call at a time and only when the state
    /// changes: a second Subscribe while subscribed, or an Unsubscribe while not subscribed, does
    /// nothing. The state changes only after the work has finished without throwing.
    /// </summary>
    public sealed class SubscribableHelper : IDisposable
    {
        private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);
        private readonly Subject<bool> _isSubscribedChange = new Subject<bool>();
        private readonly Func<Task> _subscribe;
        private readonly Func<Task> _unsubscribe;

        public SubscribableHelper(Func<Task> subscribe, Func<Task> unsubscribe)
        {
            _subscribe = subscribe ?? throw new ArgumentNullException(nameof(subscribe));
            _unsubscribe = unsubscribe ?? throw new ArgumentNullException(nameof(unsubscribe));
        }

        public bool IsSubscribed { get; private set; }

        /// <summary>
        /// Emits the new state after each change, while the next change still waits.
        /// </summary>
        public IObservable<bool> IsSubscribedChange => _isSubscribedChange;

        public async Task Subscribe()
        {
            using (await _gate.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                if (IsSubscribed)
                {
                    return;
                }

                await _subscribe().ConfigureAwait(false);
                IsSubscribed = true;
                _isSubscribedChange.OnNext(true);
            }
        }

        public async Task Unsubscribe()
        {
            using (await _gate.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                if (!IsSubscribed)
                {
                    return;
                }

                await _unsubscribe().ConfigureAwait(false);
                IsSubscribed = false;
                _isSubscribedChange.OnNext(false);
            }
        }

        public void Dispose()
        {
            _isSubscribedChange.OnCompleted();
            _isSubscribedChange.Dispose();
            _gate.Dispose();
        }
    }
}

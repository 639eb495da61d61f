/*
 * Holds one subject per key for loads and one for stores, created on first request by either a
 * listener or a broadcast, and pushes each state synchronously to the listeners subscribed at that
 * moment; earlier states are not replayed. Load and store broadcasts each run inside a context, so
 * IsLoading and IsStoring are true while listeners handle the state.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EvsaLix.Configuration;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// Broadcasts states by key to the listeners of that key.
    /// </summary>
    public sealed class StateBroadcaster : IStateBroadcaster, IDisposable
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, Subject<StateNotification>> _loads = new Dictionary<string, Subject<StateNotification>>();
        private readonly Dictionary<string, Subject<StateNotification>> _stores = new Dictionary<string, Subject<StateNotification>>();
        private readonly Subject<StateLoadRequest> _loadRequested = new Subject<StateLoadRequest>();
        private readonly BehaviorSubject<bool> _isLoading = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Counts of open contexts; nesting only ends when every context opened has been disposed.
        /// </summary>
        private int _loadingContexts;
        private int _storingContexts;

        public bool IsLoading => _isLoading.Value;

        /// <summary>
        /// Each context opened pushes true and each closed pushes whether any remain, so
        /// DistinctUntilChanged hides the repeats: two nested contexts give true, then false only
        /// when the last is closed.
        /// </summary>
        public IObservable<bool> IsLoadingChange => _isLoading.DistinctUntilChanged();

        /// <summary>
        /// True while a storing context is open or a state is being stored.
        /// </summary>
        public bool IsStoring => _storingContexts > 0;

        public IObservable<StateLoadRequest> LoadRequested => _loadRequested;

        public IDisposable NewLoadingContext()
        {
            lock (_lock)
            {
                _loadingContexts++;
                // Raised inside the lock, so the pushed values follow the counter in order.
                _isLoading.OnNext(true);
            }

            return Disposable.Create(() =>
            {
                lock (_lock)
                {
                    _loadingContexts--;
                    _isLoading.OnNext(_loadingContexts > 0);
                }
            });
        }

        public IDisposable NewStoringContext()
        {
            lock (_lock)
            {
                _storingContexts++;
            }

            return Disposable.Create(() =>
            {
                lock (_lock)
                {
                    _storingContexts--;
                }
            });
        }

        public IObservable<StateNotification> LoadStateForKey(string key) => SubjectOf(_loads, key);

        public IObservable<StateNotification> StoreStateForKey(string key) => SubjectOf(_stores, key);

        public void LoadState(IPersistentStateDictionary state, string key)
        {
            // The using closes the context even if a listener throws.
            using (NewLoadingContext())
            {
                SubjectOf(_loads, key).OnNext(new StateNotification(key, state));
            }
        }

        public void StoreState(IPersistentStateDictionary state, string key)
        {
            using (NewStoringContext())
            {
                SubjectOf(_stores, key).OnNext(new StateNotification(key, state));
            }
        }

        /// <summary>
        /// Listeners run within OnNext and may cancel the request; the caller reads their verdict
        /// from the returned object.
        /// </summary>
        public StateLoadRequest RequestLoad(IPersistentStateDictionary state)
        {
            var request = new StateLoadRequest(state);
            _loadRequested.OnNext(request);
            return request;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                foreach (var subject in _loads.Values)
                {
                    subject.Dispose();
                }

                foreach (var subject in _stores.Values)
                {
                    subject.Dispose();
                }
            }

            _loadRequested.Dispose();
            _isLoading.Dispose();
        }

        private Subject<StateNotification> SubjectOf(Dictionary<string, Subject<StateNotification>> subjects, string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // The lock keeps two callers asking for the same new key from adding it twice, which
            // would throw, and makes them share one subject.
            lock (_lock)
            {
                if (!subjects.TryGetValue(key, out var subject))
                {
                    subject = new Subject<StateNotification>();
                    subjects.Add(key, subject);
                }

                return subject;
            }
        }
    }
}

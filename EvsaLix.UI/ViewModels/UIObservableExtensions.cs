using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using EvsaLix.Diagnostics;

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// Rx helpers of the view models: the UI thread, user input debouncing, collection counts.
    /// </summary>
    public static class UIObservableExtensions
    {
        private static readonly TimeSpan UserInputDebounceTime = TimeSpan.FromMilliseconds(300);
        private static readonly Lazy<IAppLogger> Logger = new Lazy<IAppLogger>(() => AppLogger.DefaultFactory.CreateLogger<ViewModelBase>());

        /// <summary>
        /// Logs each exception as an error and passes it on (e.g. a command's ThrownExceptions).
        /// </summary>
        public static IObservable<Exception> LogException(this IObservable<Exception> source)
        {
            return source.Do(ex => Logger.Value.Error(ex, ex.Message));
        }

        public static IObservable<T> ObserveOnUIScheduler<T>(this IObservable<T> source)
        {
            return source.ObserveOn(Rx.Schedulers.UI);
        }

        public static IObservable<T> ObserveOnTaskScheduler<T>(this IObservable<T> source)
        {
            return source.ObserveOn(TaskPoolScheduler.Default);
        }

        /// <summary>
        /// Passes a value on only once the user has stopped changing it for a moment.
        /// </summary>
        public static IObservable<T> DebounceUserInput<T>(this IObservable<T> source)
        {
            return source.Throttle(UserInputDebounceTime, Rx.Schedulers.Throttler);
        }

        /// <summary>
        /// The collection's count after each change.
        /// </summary>
        public static IObservable<int> ObserveCount<T>(this ObservableCollection<T> collection)
        {
            return ObserveChanges(collection).Select(_ => collection.Count);
        }

        /// <summary>
        /// The collection's count after each change.
        /// </summary>
        public static IObservable<int> ObserveReadOnlyCount<T>(this ReadOnlyObservableCollection<T> collection)
        {
            return ObserveChanges(collection).Select(_ => collection.Count);
        }

        /// <summary>
        /// The list's count now and after each change, when the list tells its changes (e.g. an
        /// observable collection behind a read-only list); otherwise only the count now.
        /// </summary>
        public static IObservable<int> ObserveReadOnlyCount<T>(this IReadOnlyList<T> list)
        {
            var changes = list is INotifyCollectionChanged notifying
                ? ObserveChanges(notifying).Select(_ => list.Count)
                : Observable.Empty<int>();
            return changes.StartWith(list.Count);
        }

        private static IObservable<NotifyCollectionChangedEventArgs> ObserveChanges(INotifyCollectionChanged collection)
        {
            return Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    h => collection.CollectionChanged += h,
                    h => collection.CollectionChanged -= h)
                .Select(e => e.EventArgs);
        }
    }
}

using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace EvsaLix.Interfaces
{
    public static class ObservableAsyncExtensions
    {
        /// <summary>
        /// Runs the asynchronous handler for each value, one after another: the next value waits
        /// until the handler of the previous one has ended.
        /// </summary>
        public static IDisposable SubscribeAsync<T>(this IObservable<T> source, Func<T, Task> onNext)
        {
            return source
                .Select(value => Observable.FromAsync(() => onNext(value)))
                .Concat()
                .Subscribe();
        }
    }
}

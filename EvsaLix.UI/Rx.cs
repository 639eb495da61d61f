using System;
using System.Reactive.Concurrency;
using System.Windows.Threading;

namespace EvsaLix.UI
{
    /// <summary>
    /// The schedulers and timings the view models use with Rx.
    /// </summary>
    public static class Rx
    {
        /// <summary>
        /// How long property changes are gathered before a list re-sorts or re-filters.
        /// </summary>
        public static TimeSpan ChangeThrottleTime { get; } = TimeSpan.FromMilliseconds(50);

        public static class Schedulers
        {
            private static DispatcherScheduler _ui;

            /// <summary>
            /// Runs work on the application's UI thread; runs it at once when there is no
            /// application.
            /// </summary>
            public static IScheduler UI
            {
                get
                {
                    var dispatcher = System.Windows.Application.Current?.Dispatcher;
                    if (dispatcher == null)
                    {
                        return ImmediateScheduler.Instance;
                    }

                    var scheduler = _ui;
                    if (scheduler == null || scheduler.Dispatcher != dispatcher)
                    {
                        scheduler = new DispatcherScheduler(dispatcher, DispatcherPriority.Normal);
                        _ui = scheduler;
                    }

                    return scheduler;
                }
            }

            /// <summary>
            /// Times throttles and debounces off the UI thread.
            /// </summary>
            public static IScheduler Throttler => TaskPoolScheduler.Default;
        }
    }
}

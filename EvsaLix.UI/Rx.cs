using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Runtime.CompilerServices;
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
                    var dispatcher = ApplicationDispatcher;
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
            /// The application's dispatcher, or null when there is no application. An application
            /// needs PresentationFramework loaded, so until it is there the lookup is not even
            /// compiled (runtimes without WPF, e.g. Mono, lack the assembly).
            /// </summary>
            internal static Dispatcher ApplicationDispatcher
            {
                get
                {
                    if (!_presentationFrameworkLoaded)
                    {
                        _presentationFrameworkLoaded = AppDomain.CurrentDomain.GetAssemblies()
                            .Any(a => a.GetName().Name == "PresentationFramework");
                    }

                    return _presentationFrameworkLoaded ? GetApplicationDispatcher() : null;
                }
            }

            private static bool _presentationFrameworkLoaded;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private static Dispatcher GetApplicationDispatcher() => System.Windows.Application.Current?.Dispatcher;

            /// <summary>
            /// Times throttles and debounces off the UI thread.
            /// </summary>
            public static IScheduler Throttler => TaskPoolScheduler.Default;
        }
    }
}

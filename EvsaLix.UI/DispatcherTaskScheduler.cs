using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace EvsaLix.UI
{
    /// <summary>
    /// Runs work on a background STA thread with its own dispatcher, where WPF objects can be
    /// built and rendered away from the UI thread; awaits in the work continue on that thread.
    /// </summary>
    public static class DispatcherTaskScheduler
    {
        private static readonly Lazy<Dispatcher> LazyDispatcher = new Lazy<Dispatcher>(StartDispatcherThread);

        public static Task<T> Run<T>(Func<Task<T>> function)
        {
            if (function == null)
            {
                throw new ArgumentNullException(nameof(function));
            }

            return LazyDispatcher.Value.InvokeAsync(function).Task.Unwrap();
        }

        /// <summary>
        /// Ends the background thread's dispatcher, if it was started; called once when the
        /// program ends.
        /// </summary>
        public static void DisposeDefaultScheduler()
        {
            if (LazyDispatcher.IsValueCreated)
            {
                LazyDispatcher.Value.InvokeShutdown();
            }
        }

        private static Dispatcher StartDispatcherThread()
        {
            Dispatcher dispatcher = null;
            using (var started = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                    started.Set();
                    Dispatcher.Run();
                })
                {
                    IsBackground = true,
                    Name = nameof(DispatcherTaskScheduler)
                };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                started.Wait();
            }

            return dispatcher;
        }
    }
}

using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace EvsaLix.UI.ViewModels
{
    /// <summary>
    /// Runs work on the UI thread: at once when called there or when there is no application,
    /// otherwise through the application's dispatcher.
    /// </summary>
    public static class UserInterfaceTask
    {
        /// <summary>
        /// Runs the action on the UI thread and returns when it has run.
        /// </summary>
        public static void Invoke(Action action)
        {
            var dispatcher = GetDispatcher();
            if (dispatcher == null)
            {
                action();
                return;
            }

            InvokeOn(dispatcher, action);
        }

        /// <summary>
        /// Runs the function on the UI thread and returns its result.
        /// </summary>
        public static T Invoke<T>(Func<T> function)
        {
            var dispatcher = GetDispatcher();
            return dispatcher == null ? function() : InvokeOn(dispatcher, function);
        }

        /// <summary>
        /// Queues the action on the UI thread; the task ends when it has run.
        /// </summary>
        public static Task InvokeAsync(Action action)
        {
            var dispatcher = GetDispatcher();
            if (dispatcher != null)
            {
                return dispatcher.InvokeAsync(action).Task;
            }

            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }

        // Kept apart from the callers: WindowsBase builds without these overloads (Mono's) can then
        // still run the callers when there is no dispatcher.
        private static void InvokeOn(Dispatcher dispatcher, Action action) => dispatcher.Invoke(action);

        private static T InvokeOn<T>(Dispatcher dispatcher, Func<T> function) => dispatcher.Invoke(function);

        /// <summary>
        /// The dispatcher to marshal to, or null when the caller is on the UI thread or there is
        /// no application.
        /// </summary>
        private static Dispatcher GetDispatcher()
        {
            var dispatcher = Rx.Schedulers.ApplicationDispatcher;
            return dispatcher == null || dispatcher.CheckAccess() ? null : dispatcher;
        }
    }
}

using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace EvsaLix.UI
{
    /// <summary>
    /// Runs work on one dispatcher's thread: at once when called on that thread, otherwise through
    /// the dispatcher.
    /// </summary>
    public sealed class DispatcherInvoker
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherInvoker(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        public void Invoke(Action action)
        {
            if (_dispatcher.CheckAccess())
            {
                action();
                return;
            }

            _dispatcher.Invoke(action);
        }

        public T Invoke<T>(Func<T> function)
        {
            return _dispatcher.CheckAccess() ? function() : _dispatcher.Invoke(function);
        }

        /// <summary>
        /// Queues the action; the task ends when it has run.
        /// </summary>
        public Task InvokeAsync(Action action)
        {
            return _dispatcher.InvokeAsync(action).Task;
        }

        /// <summary>
        /// Queues the asynchronous action; the task ends when the action's own task has ended.
        /// </summary>
        public Task InvokeAsync(Func<Task> action)
        {
            return _dispatcher.InvokeAsync(action).Task.Unwrap();
        }

        /// <summary>
        /// Queues the function; the task gives its result.
        /// </summary>
        public Task<T> InvokeAsync<T>(Func<T> function)
        {
            return _dispatcher.InvokeAsync(function).Task;
        }
    }
}

/*
 * Builds async disposables from a state value and a cleanup function, running the function at most
 * once even when disposal is called from several threads at once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvsaLix.Extensions
{
    public static class AsyncDisposable
    {
        /// <summary>
        /// Makes an asynchronous disposable that runs the action on the state once, at the first
        /// disposal.
        /// </summary>
        public static IAsyncDisposable Create<TState>(TState state, Func<TState, Task> dispose)
        {
            if (dispose == null)
            {
                throw new ArgumentNullException(nameof(dispose));
            }

            return new ActionAsyncDisposable<TState>(state, dispose);
        }

        private sealed class ActionAsyncDisposable<TState> : IAsyncDisposable
        {
            private readonly TState _state;
            private Func<TState, Task> _dispose;

            public ActionAsyncDisposable(TState state, Func<TState, Task> dispose)
            {
                _state = state;
                _dispose = dispose;
            }

            public ValueTask DisposeAsync()
            {
                // Swapping the field to null claims the cleanup atomically: the first caller gets
                // the function, and later or racing callers get null and complete at once.
                var dispose = Interlocked.Exchange(ref _dispose, null);
                return dispose == null ? default : new ValueTask(dispose(_state));
            }
        }
    }
}

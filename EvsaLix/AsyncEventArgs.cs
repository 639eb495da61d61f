using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EvsaLix
{
    /// <summary>
    /// Event data through which handlers register asynchronous work and the raiser waits for it.
    /// </summary>
    public class AsyncEventArgs : EventArgs
    {
        private readonly List<Task> _handlers = new List<Task>();

        /// <summary>
        /// Starts the handler's work and registers it. The returned task ends with the work but
        /// never faults: failures reach the raiser through <see cref="WaitForHandlers"/>.
        /// </summary>
        public Task HandleAsync(Func<Task> handler)
        {
            Task work;
            try
            {
                work = handler();
            }
            catch (Exception exception)
            {
                work = Task.FromException(exception);
            }

            lock (_handlers) _handlers.Add(work);
            return work.ContinueWith(_ => { }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        }

        /// <summary>
        /// Completes when all work registered so far has completed; rethrows its failures.
        /// </summary>
        public async Task WaitForHandlers(CancellationToken cancellationToken = default)
        {
            Task all;
            lock (_handlers) all = Task.WhenAll(_handlers.ToArray());
            if (cancellationToken.CanBeCanceled)
            {
                var cancelled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                using (cancellationToken.Register(() => cancelled.TrySetCanceled(cancellationToken)))
                {
                    await (await Task.WhenAny(all, cancelled.Task).ConfigureAwait(false)).ConfigureAwait(false);
                }

                return;
            }

            await all.ConfigureAwait(false);
        }
    }
}

using System;
using System.Threading;

namespace EvsaLix.UI
{
    /// <summary>
    /// Cancels running work again and again: Cancel cancels the work started with the current
    /// token, and later work gets a fresh token.
    /// </summary>
    public sealed class TaskCancelerSource : IDisposable
    {
        private readonly object _gate = new object();
        private CancellationTokenSource _source = new CancellationTokenSource();

        public CancellationToken Token
        {
            get
            {
                lock (_gate)
                {
                    return _source.Token;
                }
            }
        }

        public void Cancel()
        {
            CancellationTokenSource cancelled;
            lock (_gate)
            {
                cancelled = _source;
                _source = new CancellationTokenSource();
            }

            cancelled.Cancel();
            cancelled.Dispose();
        }

        public void Dispose()
        {
            lock (_gate)
            {
                _source.Dispose();
            }
        }
    }
}

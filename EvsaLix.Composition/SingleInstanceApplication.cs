using System;
using System.Threading;

namespace EvsaLix.Composition
{
    /// <summary>
    /// A lock named across the machine that one process at a time holds, until it disposes the
    /// lock or ends. It is not tied to a thread, so it can be released after an await.
    /// </summary>
    public sealed class SingleInstanceApplication : IDisposable
    {
        private readonly Semaphore _semaphore;
        private bool _isLocked;

        public SingleInstanceApplication(string name)
        {
            _semaphore = new Semaphore(1, 1, name);
        }

        /// <summary>
        /// Takes the lock; false when another process holds it.
        /// </summary>
        public bool Lock()
        {
            if (!_isLocked)
            {
                _isLocked = _semaphore.WaitOne(0);
            }

            return _isLocked;
        }

        public void Dispose()
        {
            if (_isLocked)
            {
                _semaphore.Release();
                _isLocked = false;
            }

            _semaphore.Dispose();
        }
    }
}

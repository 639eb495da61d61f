using System;
using System.Collections.Generic;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// Base for disposable classes: disposes once, and disposes what was tied to it with
    /// DisposeWith, the last added first.
    /// </summary>
    public abstract class DisposableBase : IDisposable
    {
        private readonly Stack<IDisposable> _disposables = new Stack<IDisposable>();

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Raised once, after the object has been disposed.
        /// </summary>
        public event EventHandler Disposed;

        public void Dispose()
        {
            if (!TryBeginDispose()) return;

            Dispose(true);
            GC.SuppressFinalize(this);
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Marks the object disposed; false when it already was, so disposal runs once.
        /// </summary>
        protected bool TryBeginDispose()
        {
            lock (_disposables)
            {
                if (IsDisposed) return false;
                IsDisposed = true;
                return true;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            while (true)
            {
                IDisposable disposable;
                lock (_disposables)
                {
                    if (_disposables.Count == 0) return;
                    disposable = _disposables.Pop();
                }

                disposable.Dispose();
            }
        }

        protected internal void AddDisposable(IDisposable disposable)
        {
            lock (_disposables)
            {
                if (!IsDisposed)
                {
                    _disposables.Push(disposable);
                    return;
                }
            }

            // Added after disposal: disposed at once.
            disposable.Dispose();
        }
    }
}

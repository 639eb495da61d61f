/*
 * Keeps a stack of tied objects and disposes them once, when the first call to Dispose or
 * DisposeAsync wins the exchange on _disposed. Both then run DisposeAsync(true), which pops and
 * awaits one item at a time, so the last added goes first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// Base for asynchronously disposable classes: disposes once, and disposes what was tied to it
    /// with DisposeWith or DisposeAsyncWith, the last added first. Dispose blocks until the
    /// asynchronous disposal has finished.
    /// </summary>
    public abstract class AsyncDisposableBase : IAsyncDisposable, IDisposable
    {
        private readonly Stack<object> _disposables = new Stack<object>();
        private int _disposed;

        public bool IsDisposed => Volatile.Read(ref _disposed) != 0;

        public async ValueTask DisposeAsync()
        {
            // Exchange returns the previous flag, so a repeated call, or a call after Dispose,
            // returns without disposing again.
            if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
            await DisposeAsync(true).ConfigureAwait(false);
            GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
            AsyncHelper.RunSync(() => DisposeAsync(true).AsTask());
            GC.SuppressFinalize(this);
        }

        protected virtual async ValueTask DisposeAsync(bool disposing)
        {
            if (!disposing) return;
            while (true)
            {
                object disposable;
                // The lock covers only the pop, not the await, so AddDisposable can still take the
                // lock while an item is being disposed.
                lock (_disposables)
                {
                    if (_disposables.Count == 0) return;
                    disposable = _disposables.Pop();
                }

                await disposable.TryDisposeAsync().ConfigureAwait(false);
            }
        }

        protected void ThrowIfDisposed()
        {
            if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
        }

        internal ValueTask AddDisposable(object disposable)
        {
            lock (_disposables)
            {
                // The flag is checked under the stack's lock: an item is either pushed and later
                // popped by disposal, or disposed below.
                if (!IsDisposed)
                {
                    _disposables.Push(disposable);
                    return default;
                }
            }

            // Added after disposal: disposed at once.
            return disposable.TryDisposeAsync();
        }
    }
}

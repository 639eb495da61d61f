using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// Holds one disposable item; replacing it disposes the previous one. Updates and accesses
    /// run one at a time.
    /// </summary>
    public sealed class SerialItem<T> : IAsyncDisposable where T : class, IDisposable
    {
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        private T _item;
        private bool _disposed;

        /// <summary>
        /// Takes ownership of the item, disposes the one held before, and runs the action on the
        /// new item while holding the lock.
        /// </summary>
        public async ValueTask UpdateItem(T item, Func<T, ValueTask> action)
        {
            using (await _lock.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                if (_disposed)
                {
                    item?.Dispose();
                    throw new ObjectDisposedException(GetType().Name);
                }

                _item?.Dispose();
                _item = item;
                await action(item).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs the action on the held item (null when there is none) while holding the lock.
        /// </summary>
        public async ValueTask LockItem(Func<T, ValueTask> action)
        {
            using (await _lock.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                await action(_item).ConfigureAwait(false);
            }
        }

        public async ValueTask DisposeAsync()
        {
            using (await _lock.WaitAsyncAsDisposable().ConfigureAwait(false))
            {
                _disposed = true;
                _item?.Dispose();
                _item = null;
            }
        }
    }
}

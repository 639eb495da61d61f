using System;
using System.Threading.Tasks;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// Ties disposables to an owner and disposes objects that may or may not be disposable.
    /// </summary>
    public static class DisposableExtensions
    {
        /// <summary>
        /// Disposes the item when the owner is disposed, and returns the item.
        /// </summary>
        public static T DisposeWith<T>(this T item, DisposableBase owner) where T : IDisposable
        {
            owner.AddDisposable(item);
            return item;
        }

        /// <summary>
        /// Disposes the item when the owner is disposed, and returns the item.
        /// </summary>
        public static T DisposeWith<T>(this T item, AsyncDisposableBase owner) where T : IDisposable
        {
            // Disposing an IDisposable is synchronous, so the returned task has already completed.
            _ = owner.AddDisposable(item);
            return item;
        }

        /// <summary>
        /// Disposes the item when the owner is disposed, and returns the item.
        /// </summary>
        public static async ValueTask<T> DisposeAsyncWith<T>(this T item, AsyncDisposableBase owner) where T : IAsyncDisposable
        {
            await owner.AddDisposable(item).ConfigureAwait(false);
            return item;
        }

        /// <summary>
        /// Disposes the object if it is disposable; does nothing otherwise.
        /// </summary>
        public static void TryDispose(this object item)
        {
            (item as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Disposes the object asynchronously if it is asynchronously disposable, else
        /// synchronously if it is disposable; does nothing otherwise.
        /// </summary>
        public static ValueTask TryDisposeAsync(this object item)
        {
            if (item is IAsyncDisposable asyncDisposable) return asyncDisposable.DisposeAsync();
            (item as IDisposable)?.Dispose();
            return default;
        }
    }
}

using System;
using System.Threading.Tasks;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// Disposes the added items together, the last added first; an item added after disposal is
    /// disposed at once.
    /// </summary>
    public sealed class CompositeAsyncDisposable : AsyncDisposableBase
    {
        public ValueTask AddDisposable(IAsyncDisposable disposable) => base.AddDisposable(disposable);

        public ValueTask AddDisposable(IDisposable disposable) => base.AddDisposable(disposable);
    }
}

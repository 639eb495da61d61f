using System;
using System.Threading;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// Runs one action now and another when the result is disposed, e.g. to set and reset a flag
    /// around a block.
    /// </summary>
    public static class DisposableAction
    {
        public static IDisposable Create(Action onStart, Action onDispose)
        {
            if (onStart == null)
            {
                throw new ArgumentNullException(nameof(onStart));
            }

            if (onDispose == null)
            {
                throw new ArgumentNullException(nameof(onDispose));
            }

            onStart();
            return new Releaser(onDispose);
        }

        private sealed class Releaser : IDisposable
        {
            private Action _onDispose;

            public Releaser(Action onDispose) => _onDispose = onDispose;

            public void Dispose() => Interlocked.Exchange(ref _onDispose, null)?.Invoke();
        }
    }
}

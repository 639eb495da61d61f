using System;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// A disposable that tells when it has been disposed.
    /// </summary>
    public interface INotifyDisposed : IDisposable
    {
        bool IsDisposed { get; }

        /// <summary>
        /// Raised once, when the object is disposed.
        /// </summary>
        event EventHandler Disposed;
    }
}

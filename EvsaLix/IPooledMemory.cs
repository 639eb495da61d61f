using System;

namespace EvsaLix
{
    /// <summary>
    /// A handle on memory shared by borrowing: every handle must be disposed, and the memory is
    /// released when the last one is.
    /// </summary>
    public interface IPooledMemory : IDisposable
    {
        IDisposable Borrow();
    }
}

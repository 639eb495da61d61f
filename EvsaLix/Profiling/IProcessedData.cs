using System;
using EvsaLix.Buffers;

namespace EvsaLix.Profiling
{
    /// <summary>
    /// Processed data. Borrow gives a new handle on the same buffers and metadata; every handle
    /// must be disposed.
    /// </summary>
    public interface IProcessedData : IDisposable
    {
        PooledMemoryCollection<int> Buffers { get; }

        IMetadataSettable Metadata { get; }

        IProcessedData Borrow();
    }
}

using System;
using EvsaLix.Buffers;

namespace EvsaLix.Profiling
{
    /// <summary>
    /// Raw data from a source. Borrow gives a new handle on the same buffers and metadata; every
    /// handle must be disposed.
    /// </summary>
    public interface IRawData : IDisposable
    {
        PooledMemoryCollection<byte> Buffers { get; }

        IMetadataSettable Metadata { get; }

        IRawData Borrow();
    }
}

using EvsaLix.Buffers;

namespace EvsaLix
{
    /// <summary>
    /// A handle on pooled memory of <typeparamref name="T"/>; see <see cref="IPooledMemory"/>.
    /// </summary>
    public interface IPooledMemory<T> : IPooledMemory
    {
        System.Memory<T> Memory { get; }

        BufferSize BufferSize { get; }

        PooledMemoryIdentifier Identifier { get; }

        IMetadataSettable Metadata { get; }

        new IPooledMemory<T> Borrow();
    }
}

using System;
using System.Buffers;
using System.Threading;

namespace EvsaLix.Buffers
{
    /// <summary>
    /// Memory rented from an <see cref="ArrayPool{T}"/> and shared by borrowing: each handle is
    /// disposed once, and the array goes back to the pool when the last handle is disposed.
    /// </summary>
    public sealed class PooledMemory<T> : IPooledMemory<T>
    {
        private sealed class Lease
        {
            public T[] Array;
            public ArrayPool<T> Pool;
            public int Handles = 1;
            public readonly MetadataContainer Metadata = new MetadataContainer();
            public readonly PooledMemoryIdentifier Identifier = PooledMemoryIdentifier.FromGuid(Guid.NewGuid());
        }

        private readonly Lease _lease;
        private int _disposed;

        private PooledMemory(Lease lease, int length)
        {
            _lease = lease;
            Memory = new Memory<T>(lease.Array, 0, length);
            BufferSize = BufferSize.CreateFromLength<T>(length);
        }

        /// <summary>
        /// Rents memory of the given length from the pool (the shared pool when none is given).
        /// </summary>
        public static PooledMemory<T> Rent(int length, ArrayPool<T> pool = null)
        {
            pool = pool ?? ArrayPool<T>.Shared;
            return new PooledMemory<T>(new Lease { Array = pool.Rent(length), Pool = pool }, length);
        }

        public Memory<T> Memory { get; }

        public BufferSize BufferSize { get; }

        public PooledMemoryIdentifier Identifier => _lease.Identifier;

        public IMetadataSettable Metadata => _lease.Metadata;

        public IPooledMemory<T> Borrow()
        {
            if (Volatile.Read(ref _disposed) != 0) throw new ObjectDisposedException(GetType().Name);
            Interlocked.Increment(ref _lease.Handles);
            return new PooledMemory<T>(_lease, Memory.Length);
        }

        IDisposable IPooledMemory.Borrow() => Borrow();

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
            if (Interlocked.Decrement(ref _lease.Handles) == 0) _lease.Pool.Return(_lease.Array);
        }
    }
}

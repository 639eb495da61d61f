/*
 * Wraps a caller-supplied array as pooled memory: Memory and BufferSize are built from the whole
 * array, and Borrow hands out further instances over the same array and the same metadata
 * container, each with its own new Identifier.
 */
using System;
using EvsaLix.Buffers;

namespace EvsaLix.Profiling
{
    public sealed class ArrayPooledMemory<T>: IPooledMemory<T> where T : unmanaged
    {
        private T[] _data;
        private MetadataContainer _metadata;

        public PooledMemoryIdentifier Identifier { get; } = PooledMemoryIdentifier.FromGuid(Guid.NewGuid());

        public ArrayPooledMemory(T[] data)
        {
            _data = data ?? throw new ArgumentNullException(nameof(data));
            _metadata = new MetadataContainer();
            BufferSize = BufferSize.CreateFromLength<T>(data.Length);
            Memory = new Memory<T>(_data);
        }

        private ArrayPooledMemory(T[] data, MetadataContainer metadataContainer)
        {
            _data = data;
            _metadata = metadataContainer;
            BufferSize = BufferSize.CreateFromLength<T>(data.Length);
            Memory = new Memory<T>(_data);
        }

        public Memory<T> Memory { get; }

        public BufferSize BufferSize { get; }

        /// <summary>
        /// The borrowed instance shares the array and metadata, so writes through either Memory are
        /// seen by both.
        /// </summary>
        public IPooledMemory<T> Borrow() => new ArrayPooledMemory<T>(_data, _metadata);

        public IMetadataSettable Metadata => _metadata;

        public void Dispose()
        {
            _data = null;
            // Clearing the shared container removes the metadata for every instance borrowed from
            // the same source, not only this one.
            _metadata?.ClearMetadata();
            _metadata = null;
        }

        #region IPooledMemory

        IDisposable IPooledMemory.Borrow() => Borrow();

        #endregion
    }
}

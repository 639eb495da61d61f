using System;
using EvsaLix.Buffers;

namespace EvsaLix.Profiling
{
	/// <summary>
	/// Represents processed profiling data memory.
	/// </summary>
	public sealed class ProcessedDataBuffer : IPooledMemory<int>
	{
		/// <summary>
		/// The wrapped memory supplies the data, size and identifier, and this class only adds
		/// shared metadata.
		/// </summary>
		private readonly IPooledMemory<int> _memory;
		private readonly MetadataContainer _metadataContainer;

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessedDataBuffer"/> class.
		/// </summary>
		/// <param name="memory">The backing memory.</param>
		/// <param name="metadataContainer">The metadata container.</param>
		public ProcessedDataBuffer(IPooledMemory<int> memory, MetadataContainer metadataContainer)
		{
			_memory = memory ?? throw new ArgumentNullException(nameof(memory));
			_metadataContainer = metadataContainer ?? throw new ArgumentNullException(nameof(metadataContainer));
		}

		#region IPooledMemory<int> Members

		/// <inheritdoc />
		public void Dispose()
		{
			_memory.Dispose();
		}

		/// <inheritdoc />
		public PooledMemoryIdentifier Identifier => _memory.Identifier;

		/// <inheritdoc />
		public BufferSize BufferSize => _memory.BufferSize;

		/// <inheritdoc />
		public IPooledMemory<int> Borrow()
		{
			// Borrowed buffers keep pointing at the same metadata container.
			return new ProcessedDataBuffer(_memory.Borrow(), _metadataContainer);
		}

		/// <inheritdoc />
		public IMetadataSettable Metadata => _metadataContainer;

		/// <inheritdoc />
		public Memory<int> Memory => _memory.Memory;

		/// <inheritdoc />
		IDisposable IPooledMemory.Borrow()
		{
			return Borrow();
		}

		#endregion IPooledMemory<int> Members
	}
}

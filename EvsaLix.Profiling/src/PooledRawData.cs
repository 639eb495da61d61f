using EvsaLix.Buffers;

namespace EvsaLix.Profiling
{
	/// <summary>
	/// Represents view data from scanner.
	/// </summary>
	public sealed class PooledRawData : IRawData
	{
		private readonly MetadataContainer _metadataContainer;

		/// <summary>
		/// Initializes a new instance of the <see cref="PooledRawData"/> class.
		/// </summary>
		/// <param name="buffers">The raw data buffers.</param>
		public PooledRawData(params IPooledMemory<byte>[] buffers)
		{
			// Each instance created here gets its own new metadata container.
			Buffers = new PooledMemoryCollection<byte>(buffers);
			_metadataContainer = new MetadataContainer();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PooledRawData"/> class.
		/// </summary>
		/// <param name="memoryCollection">The raw data memory collection.</param>
		public PooledRawData(PooledMemoryCollection<byte> memoryCollection)
		{
			Buffers = memoryCollection;
			_metadataContainer = new MetadataContainer();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PooledRawData"/> class.
		/// </summary>
		/// <param name="memoryCollection">The raw data memory collection.</param>
		/// <param name="metadataContainer">The metadata container.</param>
		public PooledRawData(PooledMemoryCollection<byte> memoryCollection, MetadataContainer metadataContainer)
		{
			// Sharing the metadata container lets borrowed copies see metadata set through any
			// copy.
			Buffers = memoryCollection;
			_metadataContainer = metadataContainer;
		}

		#region IRawData Members

		/// <inheritdoc />
		public void Dispose()
		{
			// This only releases this instance's buffer references and leaves the shared metadata
			// alone.
			this.Buffers.Dispose();
		}

		/// <inheritdoc />
		public PooledMemoryCollection<byte> Buffers { get; }

		/// <inheritdoc />
		public IMetadataSettable Metadata => _metadataContainer;

		/// <inheritdoc />
		public IRawData Borrow()
		{
			// The borrow shares both the buffers and the metadata, so each borrow needs its own
			// Dispose.
			return new PooledRawData(Buffers.Borrow(), _metadataContainer);
		}

		#endregion IRawData Members
	}
}

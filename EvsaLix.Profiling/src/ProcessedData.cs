using System;
using EvsaLix.Buffers;

namespace EvsaLix.Profiling
{
	/// <summary>
	/// Represents data from Processing.
	/// </summary>
	public sealed class ProcessedData : IProcessedData
	{
		private readonly MetadataContainer _metadata;
		private readonly PooledMemoryCollection<int> _buffers;

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessedData"/> class.
		/// </summary>
		/// <param name="buffers">The pooled memory buffers.</param>
		public ProcessedData(params IPooledMemory<int>[] buffers)
		{
			_buffers = new PooledMemoryCollection<int>(buffers);
			_metadata = new MetadataContainer();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessedData"/> class.
		/// </summary>
		/// <param name="buffers">The pooled memory .</param>
		/// <param name="metadata">The metadata.</param>
		public ProcessedData(PooledMemoryCollection<int> buffers, MetadataContainer metadata)
		{
			// This overload is used by Borrow, so the buffers and metadata are shared between
			// instances.
			_buffers = buffers ?? throw new ArgumentNullException(nameof(buffers));
			_metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
		}

		#region IProcessedData Members

		/// <inheritdoc />
		public void Dispose()
		{
			_buffers.Dispose();
		}

		/// <inheritdoc />
		public PooledMemoryCollection<int> Buffers => _buffers;

		/// <inheritdoc />
		public IMetadataSettable Metadata => _metadata;

		/// <inheritdoc />
		public IProcessedData Borrow()
		{
			// The new reference must be disposed independently of this one.
			return new ProcessedData(_buffers.Borrow(), _metadata);
		}

		#endregion IProcessedData Members
	}
}

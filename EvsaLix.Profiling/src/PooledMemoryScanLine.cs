using System;

namespace EvsaLix.Profiling
{
	/// <summary>
	/// Represents a ScanLine with pixel position.
	/// </summary>
	public sealed class PooledMemoryScanLine : IScanLine
	{
		private readonly IPooledMemory<int> _memory;

		/// <summary>
		/// Initializes a new instance of the <see cref="PooledMemoryScanLine"/> class.
		/// </summary>
		/// <param name="memory">The backing memory.</param>
		public PooledMemoryScanLine(IPooledMemory<int> memory)
			: this(memory, new PixelPosition(0, 0), new PixelPosition(memory.BufferSize.Length - 1, 0))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PooledMemoryScanLine"/> class.
		/// </summary>
		/// <param name="memory">The backing memory.</param>
		/// <param name="start">The start pixel position.</param>
		/// <param name="end">The end pixel position.</param>
		public PooledMemoryScanLine(IPooledMemory<int> memory, PixelPosition start, PixelPosition end)
		{
			_memory = memory ?? throw new ArgumentNullException(nameof(memory));
			Start = start;
			End = end;
		}

		#region IScanLine Members

		/// <inheritdoc cref="IScanLine.Start"/>
		public PixelPosition Start { get; }

		/// <inheritdoc cref="IScanLine.End"/>
		public PixelPosition End { get; }

		/// <inheritdoc />
		public void Dispose()
		{
			_memory.Dispose();
		}

		/// <inheritdoc />
		public IScanLine Borrow()
		{
			// The borrow shares the same backing memory and aperture, and each instance must be
			// disposed separately.
			return new PooledMemoryScanLine(_memory.Borrow(), Start, End);
		}

		/// <inheritdoc />
		public IMetadataSettable Metadata => _memory.Metadata;

		/// <inheritdoc/>
		public Span<int> GetFullDataSpan()
		{
			// Return this line only.
			return _memory.Memory.Span.Slice(0, _memory.BufferSize.Length);
		}

		/// <inheritdoc/>
		public Span<int> GetAperturedDataSpan()
		{
			// Return this line only.
			return _memory.Memory.Span.Slice(Start.X, End.X - Start.X + 1);
		}

		#endregion IScanLine Members
	}
}

/*
 * Presents an int array as a scan line whose aperture runs from Start.X to End.X inclusive; by
 * default it covers the whole array on row 0. Borrow returns another view over the same array,
 * metadata and bounds, and Dispose releases nothing.
 */
using System;
using EvsaLix.Buffers;

namespace EvsaLix.Profiling
{
    public sealed class ArrayScanLine : IScanLine
    {
        private readonly int[] _data;
        private readonly MetadataContainer _metadata;

        /// <summary>
        /// For a 10-element array the defaults are Start (0,0) and End (9,0).
        /// </summary>
        public ArrayScanLine(int[] data)
            : this(data, new PixelPosition(0, 0), new PixelPosition(data.Length - 1, 0))
        {
        }

        public ArrayScanLine(int[] data, PixelPosition start, PixelPosition end)
        {
            _data = data ?? throw new ArgumentNullException(nameof(data));

            _metadata = new MetadataContainer();

            Start = start;
            End = end;
        }

        private ArrayScanLine(int[] data, MetadataContainer metadataContainer, PixelPosition start, PixelPosition end)
        {
            _data = data ?? throw new ArgumentNullException(nameof(data));
            _metadata = metadataContainer ?? throw new ArgumentNullException(nameof(metadataContainer));

            Start = start;
            End = end;
        }

        public PixelPosition Start { get; }

        public PixelPosition End { get; }

        public void Dispose()
        {
            // Do nothing;
        }

        public IScanLine Borrow()
        {
            return new ArrayScanLine(_data, _metadata, Start, End);
        }

        public IMetadataSettable Metadata => _metadata;

        public Span<int> GetFullDataSpan() => _data.AsSpan();

        public Span<int> GetAperturedDataSpan()
        {
            var span = _data.AsSpan();
            // Only the X coordinates are used: Start.X 2 and End.X 5 give length 5 - 2 + 1 = 4,
            // the elements at indexes 2 to 5.
            return span.Slice(Start.X, End.X - Start.X + 1);
        }
    }
}

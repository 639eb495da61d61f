using System;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// One frame as the beam display shows it: row-major pixel values (index y * Width + x) and the
    /// subtraction offset that was added to them.
    /// </summary>
    public class FrameDisplay
    {
        private readonly int[] _data;

        public FrameDisplay(int width, int height, bool hasData, int offset, DateTime timeStamp, int[] data)
        {
            Width = width;
            Height = height;
            HasData = hasData;
            Offset = offset;
            TimeStamp = timeStamp;
            _data = data;
        }

        public int Width { get; }

        public int Height { get; }

        public bool HasData { get; }

        /// <summary>
        /// The subtraction offset contained in every pixel value.
        /// </summary>
        public int Offset { get; }

        public DateTime TimeStamp { get; }

        /// <summary>
        /// The pixel buffer itself, not a copy; it may be longer than Width * Height.
        /// </summary>
        public int[] GetData()
        {
            return _data;
        }
    }
}

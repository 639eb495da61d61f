namespace EvsaLix.Extensions.ValueTypes
{
    /// <summary>
    /// A number of frames. A class, so that "no count" can be null.
    /// </summary>
    public sealed class FrameCount
    {
        public FrameCount(int value) => Value = value;

        /// <summary>
        /// No limit: a capture of this count runs until stopped (a frame count of 0).
        /// </summary>
        public static FrameCount Infinite { get; } = new FrameCount(0);

        public int Value { get; }

        public bool IsInfinite => Value == 0;
    }
}

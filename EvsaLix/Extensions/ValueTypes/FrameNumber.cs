namespace EvsaLix.Extensions.ValueTypes
{
    /// <summary>
    /// A 1-based frame number; <see cref="Empty"/> (0) means no frame.
    /// </summary>
    public readonly struct FrameNumber
    {
        public static readonly FrameNumber Empty = new FrameNumber(0);

        public FrameNumber(int value) => Value = value;

        public int Value { get; }
    }
}

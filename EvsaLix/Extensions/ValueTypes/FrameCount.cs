namespace EvsaLix.Extensions.ValueTypes
{
    /// <summary>
    /// A number of frames. A class, so that "no count" can be null.
    /// </summary>
    public sealed class FrameCount
    {
        public FrameCount(int value) => Value = value;

        public int Value { get; }
    }
}

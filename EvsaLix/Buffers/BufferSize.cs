namespace EvsaLix.Buffers
{
    /// <summary>
    /// The size of a buffer as its number of elements.
    /// </summary>
    public readonly struct BufferSize
    {
        private BufferSize(int length) => Length = length;

        public int Length { get; }

        public static BufferSize CreateFromLength<T>(int length) => new BufferSize(length);
    }
}

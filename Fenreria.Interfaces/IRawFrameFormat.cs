namespace Fenreria.Interfaces
{
    /// <summary>
    /// The frame format a camera delivers: its size and pixel depth.
    /// </summary>
    public interface IRawFrameFormat
    {
        /// <summary>
        /// "{Width}X{Height}:{BinningX}s:{BitsPerPixel}bpp".
        /// </summary>
        string Name { get; }

        int Width { get; }

        int Height { get; }

        int BitsPerPixel { get; }
    }
}

namespace Fenreria.Interfaces.RawDataSource
{
    /// <summary>
    /// A frame format of a camera.
    /// </summary>
    public interface IRawFrame
    {
        /// <summary>
        /// "{Width}X{Height}:{BinningX}s:{BitsPerPixel}bpp".
        /// </summary>
        string Name { get; }

        int Width { get; }

        int Height { get; }

        int BitsPerPixel { get; }

        int BinningX { get; }

        double PixelScaleXum { get; set; }

        double PixelScaleYum { get; set; }
    }
}

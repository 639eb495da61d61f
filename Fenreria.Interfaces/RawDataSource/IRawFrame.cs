namespace Fenreria.Interfaces.RawDataSource
{
    /// <summary>
    /// A frame format of a camera, with its binning and pixel pitch.
    /// </summary>
    public interface IRawFrame : IRawFrameFormat
    {
        int BinningX { get; }

        double PixelScaleXum { get; set; }

        double PixelScaleYum { get; set; }
    }
}

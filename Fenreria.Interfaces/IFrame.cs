using System;

namespace Fenreria.Interfaces
{
    /// <summary>
    /// One frame of camera data.
    /// </summary>
    public interface IFrame
    {
        int Width { get; }

        int Height { get; }

        /// <summary>
        /// The pixels row by row (index y * Width + x), each raw count shifted left by
        /// NormalizedShift so full scale is about int.MaxValue.
        /// </summary>
        int[] Data { get; }

        int NormalizedShift { get; }

        /// <summary>
        /// The sum of Data over the whole frame.
        /// </summary>
        double Total { get; }

        DateTime TimeStamp { get; }

        int BinningX { get; }

        double PixelScaleXum { get; }

        string Comment { get; }

        /// <summary>
        /// The exposure, gain and black level the camera had for this frame; negative when unknown.
        /// </summary>
        double ExposureStamp { get; }

        double GainStamp { get; }

        double BlacklevelStamp { get; }

        int OffsetX { get; }

        int OffsetY { get; }

        int OriginalBitsPerPixel { get; }

        double OriginalGamma { get; }

        long SequenceID { get; }

        bool HasData { get; }

        /// <summary>
        /// Where the data source's auto exposure stood when this frame arrived.
        /// </summary>
        ProcessingStatus AutoX { get; }
    }
}

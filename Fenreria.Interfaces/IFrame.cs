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
        /// The whole frame, row-major (index y * Width + x), raw counts shifted left by
        /// <see cref="NormalizedShift"/>.
        /// </summary>
        int[] Data { get; }

        int NormalizedShift { get; }

        /// <summary>
        /// The sum over the whole frame.
        /// </summary>
        long Total { get; }

        DateTime TimeStamp { get; }

        int BinningX { get; }

        double PixelScaleXum { get; }

        string Comment { get; }

        /// <summary>
        /// Exposure, gain and black level of the frame; negative when not known.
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

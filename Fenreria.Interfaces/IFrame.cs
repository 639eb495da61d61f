using System;
using EvsaLix.Configuration;

namespace Fenreria.Interfaces
{
    /// <summary>
    /// One frame of camera data; its state holds all of it, so a saved frame can be read back.
    /// </summary>
    public interface IFrame : IPersistent
    {
        int Width { get; }

        int Height { get; }

        /// <summary>
        /// The size its data was taken at; 0 before a frame has been taken.
        /// </summary>
        int AllocatedWidth { get; }

        int AllocatedHeight { get; }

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

        /// <summary>
        /// The frame's number: counted by the data source, or its number in the file it was read
        /// from.
        /// </summary>
        ulong SequenceID { get; set; }

        bool HasData { get; }

        /// <summary>
        /// Where the data source's auto exposure stood when this frame arrived.
        /// </summary>
        ProcessingStatus AutoX { get; }
    }
}

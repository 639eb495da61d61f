/*
 * Holds a frame format's size, encoding and binning, fixed when built, and a pixel pitch that can
 * be set later; its name is derived from them.
 */
using System;

namespace Fenreria.Interfaces.RawDataSource
{
    /// <summary>
    /// A frame format: size, pixel encoding, binning and pixel pitch.
    /// </summary>
    [Serializable]
    public class RawFrame : IRawFrame
    {
        public RawFrame(int width, int height, DataEncoding encoding, int binningX, int binningY, BinType binType)
        {
            Width = width;
            Height = height;
            Encoding = encoding;
            BinningX = binningX;
            BinningY = binningY;
            BinType = binType;
        }

        /// <summary>
        /// For example, 640 by 480, Intel_16, BinningX 2 gives "640X480:2s:16bpp"; BinningY and
        /// BinType are not part of the name.
        /// </summary>
        public string Name => $"{Width}X{Height}:{BinningX}s:{BitsPerPixel}bpp";

        public int Width { get; }

        public int Height { get; }

        public DataEncoding Encoding { get; }

        /// <summary>
        /// Any encoding but Intel_8 counts as 16 bits.
        /// </summary>
        public int BitsPerPixel => Encoding == DataEncoding.Intel_8 ? 8 : 16;

        public int BinningX { get; }

        public int BinningY { get; }

        public BinType BinType { get; }

        public double PixelScaleXum { get; set; }

        public double PixelScaleYum { get; set; }
    }
}

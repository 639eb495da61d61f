using System;
using System.IO;
using BitMiracle.LibTiff.Classic;

namespace Fenreria.Shared
{
    /// <summary>
    /// A frame's counts as a grey TIFF image (LibTiff): 8-bit samples when the counts fit, else
    /// 16-bit, LZW-compressed, with the counts' full scale in MaxSampleValue (e.g. 4095 for a
    /// 12-bit camera), so that reading the image back gives the same counts and scale.
    /// </summary>
    internal static class FrameTiff
    {
        /// <summary>
        /// The image of a frame whose data are counts shifted left by <paramref name="shift"/>
        /// (full scale 2^(31 - shift)). Counts of more than 16 bits (sums of frames) keep their
        /// top 16 bits.
        /// </summary>
        public static byte[] Write(int width, int height, int[] data, int shift)
        {
            int bits = 31 - shift;
            if (bits > 16)
            {
                shift += bits - 16;
                bits = 16;
            }

            int sampleBits = bits <= 8 ? 8 : 16;
            int maxValue = (1 << bits) - 1;
            var stream = new MemoryStream();
            using (var tiff = Tiff.ClientOpen("frame", "w", stream, new TiffStream()))
            {
                tiff.SetField(TiffTag.IMAGEWIDTH, width);
                tiff.SetField(TiffTag.IMAGELENGTH, height);
                tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                tiff.SetField(TiffTag.BITSPERSAMPLE, sampleBits);
                tiff.SetField(TiffTag.MAXSAMPLEVALUE, maxValue);
                tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                tiff.SetField(TiffTag.COMPRESSION, Compression.LZW);
                tiff.SetField(TiffTag.ROWSPERSTRIP, height);

                var row = new byte[width * sampleBits / 8];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int count = Math.Max(0, Math.Min(data[y * width + x] >> shift, maxValue));
                        if (sampleBits == 8)
                        {
                            row[x] = (byte)count;
                        }
                        else
                        {
                            row[2 * x] = (byte)count;
                            row[2 * x + 1] = (byte)(count >> 8);
                        }
                    }

                    tiff.WriteScanline(row, y);
                }

                tiff.WriteDirectory();
            }

            return stream.ToArray();
        }

        /// <summary>
        /// The counts of a grey 8- or 16-bit TIFF image, row by row, and the bits of their full
        /// scale (those of MaxSampleValue, by default the sample's).
        /// </summary>
        public static int[] Read(byte[] image, out int width, out int height, out int bits)
        {
            using (var tiff = Tiff.ClientOpen("frame", "r", new MemoryStream(image), new TiffStream()))
            {
                if (tiff == null)
                {
                    throw new InvalidDataException("The data is not a TIFF image.");
                }

                width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                int samples = tiff.GetFieldDefaulted(TiffTag.SAMPLESPERPIXEL)[0].ToInt();
                int sampleBits = tiff.GetFieldDefaulted(TiffTag.BITSPERSAMPLE)[0].ToInt();
                if (samples != 1 || (sampleBits != 8 && sampleBits != 16))
                {
                    throw new NotSupportedException("Only grey 8- or 16-bit TIFF images can be read into a frame.");
                }

                int maxValue = tiff.GetFieldDefaulted(TiffTag.MAXSAMPLEVALUE)[0].ToInt();
                bits = 0;
                while (bits < sampleBits && maxValue >> bits > 0)
                {
                    bits++;
                }

                bits = bits == 0 ? sampleBits : bits;
                var counts = new int[width * height];
                var row = new byte[tiff.ScanlineSize()];
                for (int y = 0; y < height; y++)
                {
                    tiff.ReadScanline(row, y);
                    for (int x = 0; x < width; x++)
                    {
                        counts[y * width + x] = sampleBits == 8 ? row[x] : row[2 * x] | row[2 * x + 1] << 8;
                    }
                }

                return counts;
            }
        }
    }
}

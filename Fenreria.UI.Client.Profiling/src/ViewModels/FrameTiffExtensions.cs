using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Fenreria.Interfaces;

namespace Fenreria.UI.Client.ViewModels
{
    /// <summary>
    /// A frame as a 16-bit grey image of its counts (as the core's FrameTiff writes them: counts
    /// of more than 16 bits keep their top 16), and an image written as a TIFF file.
    /// </summary>
    public static class FrameTiffExtensions
    {
        public static BitmapSource FillBitmapWithFrame(this IFrame frame)
        {
            if (frame == null)
            {
                throw new ArgumentNullException(nameof(frame));
            }

            var data = frame.Data;
            var shift = Math.Max(frame.NormalizedShift, 15);
            var pixels = new ushort[frame.Width * frame.Height];
            for (var i = 0; i < pixels.Length && i < data.Length; i++)
            {
                pixels[i] = (ushort)(Math.Max(0, data[i]) >> shift);
            }

            return BitmapSource.Create(frame.Width, frame.Height, 96, 96, PixelFormats.Gray16, null, pixels, frame.Width * sizeof(ushort));
        }

        public static void SaveAsTiff(this BitmapSource bitmap, string filePath, TiffCompressOption compression)
        {
            var encoder = new TiffBitmapEncoder { Compression = compression };
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(filePath))
            {
                encoder.Save(stream);
            }
        }
    }
}

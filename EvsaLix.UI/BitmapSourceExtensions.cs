using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace EvsaLix.UI
{
    public static class BitmapSourceExtensions
    {
        /// <summary>
        /// The WPF image as a GDI+ bitmap (e.g. for a report), through a PNG copy.
        /// </summary>
        public static Bitmap ToBitmap(this BitmapSource source)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                stream.Position = 0;
                using (var decoded = new Bitmap(stream))
                {
                    // A bitmap made from a stream needs the stream while it lives; the copy does not.
                    return new Bitmap(decoded);
                }
            }
        }
    }
}

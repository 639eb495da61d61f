using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace BeamPeek.UI.Extensions
{
    public static class BitmapSourceExtensions
    {
        /// <summary>
        /// A System.Drawing copy of the image (through PNG, so transparency is kept).
        /// </summary>
        public static Bitmap ToBitmap(this BitmapSource source)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            using (var image = Image.FromStream(stream))
            {
                return new Bitmap(image);
            }
        }
    }
}

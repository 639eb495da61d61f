// Stands in for WriteableBitmapEx's BitmapFactory: makes blank WriteableBitmaps.
namespace System.Windows.Media.Imaging
{
    public static class BitmapFactory
    {
        /// <summary>
        /// A transparent Pbgra32 bitmap at 96 DPI, so its Width and Height equal its pixel size.
        /// </summary>
        public static WriteableBitmap New(int pixelWidth, int pixelHeight)
        {
            return new WriteableBitmap(pixelWidth, pixelHeight, 96.0, 96.0, PixelFormats.Pbgra32, null);
        }
    }
}

// Stands in for WriteableBitmapEx's WriteableBitmapExtensions: Resize with nearest-neighbour interpolation, Clear.
namespace System.Windows.Media.Imaging
{
    public static class WriteableBitmapExtensions
    {
        public enum Interpolation
        {
            NearestNeighbor
        }

        /// <summary>
        /// A new 32 bits per pixel bitmap of the given size, each pixel copied from the source
        /// pixel it falls on. E.g. a 2x1 source resized to 4x1 gives a a b b.
        /// </summary>
        public static WriteableBitmap Resize(this WriteableBitmap bmp, int width, int height, Interpolation interpolation)
        {
            int sourceWidth = bmp.PixelWidth;
            int sourceHeight = bmp.PixelHeight;
            var source = new int[sourceWidth * sourceHeight];
            bmp.CopyPixels(source, sourceWidth * 4, 0);

            var target = new int[width * height];
            for (int y = 0; y < height; y++)
            {
                int sourceRow = (int)((long)y * sourceHeight / height) * sourceWidth;
                for (int x = 0; x < width; x++)
                {
                    target[y * width + x] = source[sourceRow + (int)((long)x * sourceWidth / width)];
                }
            }

            var result = BitmapFactory.New(width, height);
            result.WritePixels(new Int32Rect(0, 0, width, height), target, width * 4, 0);
            return result;
        }

        /// <summary>
        /// Sets every pixel to transparent black.
        /// </summary>
        public static void Clear(this WriteableBitmap bmp)
        {
            var pixels = new int[bmp.PixelWidth * bmp.PixelHeight];
            bmp.WritePixels(new Int32Rect(0, 0, bmp.PixelWidth, bmp.PixelHeight), pixels, bmp.PixelWidth * 4, 0);
        }
    }
}

/*
 * Renders a frame's integer data into a WPF WriteableBitmap through a colour palette. The public
 * overloads take the output size from the export options or from explicit arguments. They always
 * draw at the frame's own size into a pooled pixel buffer and copy that buffer into the bitmap.
 * They scale with nearest-neighbour only when the requested size differs from the frame size.
 */
using System;
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace EvsaLix.UI.BeamDisplay
{
    public static partial class FrameBitmapExtensions
    {
         public static WriteableBitmap FillBitmapWithFrame(this FrameDisplay frame,
            DisplayExportOptions options, ColorPalette colorPalette)
         {
             // With no export size, the frame's own dimensions are used. A size of 800.7 x 600
             // truncates to 800 x 600.
             var width = (int?) options.Size?.Width ?? frame.Width;
             var height = (int?) options.Size?.Height ?? frame.Height;

             return frame.FillBitmapWithFrame(width, height, colorPalette);
         }

        public static WriteableBitmap FillBitmapWithFrame(this FrameDisplay frame, int width, int height, ColorPalette colorPalette)
        {
            var dataArea = new Rect(new Size(frame.Width, frame.Height));
            var bitmap = BitmapFactory.New((int)dataArea.Width, (int)dataArea.Height);
            
            FillBitmapWithFrame(bitmap, dataArea, frame.Width, frame.GetData(), colorPalette);

            if (width != (int) bitmap.Width || height != (int) bitmap.Height)
            {
                // Nearest-neighbour keeps pixels as hard-edged blocks, so a 100 x 50 frame
                // requested at 400 x 200 shows each data point as a 4 x 4 block. Resize returns a
                // new bitmap.
                bitmap = bitmap.Resize(width, height,  WriteableBitmapExtensions.Interpolation.NearestNeighbor);
            }

            return bitmap;
        }

        [SuppressMessage("Microsoft.MSInternal", "CA908", Justification = "The internal PixelArray is not accessible outside of this class, but is far more efficent than using the bitmap.SetPixel API repeatedly.")]
        private static void FillBitmapWithFrame(
            this WriteableBitmap bitmapSource,
            Rect dataArea,
            int frameWidth,
            int[] beamData,
            ColorPalette colorPalette)
        {
            int w = (int) dataArea.Width;
            int h = (int) dataArea.Height;

            // A zero-width or zero-height area is rejected before any buffer is rented.
            if (Math.Abs(dataArea.Width) < double.Epsilon
                || Math.Abs(dataArea.Height) < double.Epsilon)
            {
                throw new ArgumentException("The data area is not valid.");
            }

            if ((int) bitmapSource.Width != w
                || (int) bitmapSource.Height != h)
            {
                throw new ArgumentException("The bitmap is not of correct size for the frame data.");
            }

            // Four bytes per 32-bit pixel. The pool may hand back a larger array than requested.
            var tempBuffer = ArrayPool<byte>.Shared.Rent(w * h * 4);

            try
            {
                // Reinterprets the bytes as ints so that each element holds one whole pixel.
                var bitmap = MemoryMarshal.Cast<byte, int>(tempBuffer.AsSpan());

                FillBufferWithFrame(bitmap, dataArea, frameWidth, beamData, colorPalette);

                bitmapSource.WritePixels(new Int32Rect(0, 0, w, h), tempBuffer, bitmapSource.BackBufferStride, 0);
            }
            finally
            {
                // Returned in finally, so the buffer goes back to the pool even if filling or
                // copying throws.
                ArrayPool<byte>.Shared.Return(tempBuffer);
            }
        }
    }
}

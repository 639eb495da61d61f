using System;
using System.Windows;
using System.Windows.Media;

namespace EvsaLix.UI.BeamDisplay
{
    public static partial class FrameBitmapExtensions
    {
        /// <summary>
        /// Writes the data area of the frame into the buffer as packed Pbgra32 pixels, one int per
        /// pixel and rows of dataArea.Width with no padding. Outside the data (no data, or a buffer
        /// shorter than the area) the pixels are left transparent.
        /// </summary>
        public static void FillBufferWithFrame(Span<int> buffer, Rect dataArea, int frameWidth, int[] data, ColorPalette colorPalette)
        {
            buffer.FillBufferWithFrame(dataArea, frameWidth, data, colorPalette, default(Color));
        }

        /// <summary>
        /// Writes the data area of the frame into the buffer as packed Pbgra32 pixels, one int per
        /// pixel and rows of dataArea.Width with no padding. Each value, less the palette's offset,
        /// picks its palette colour (see GetColorIndex). Without a palette the values are taken to
        /// be packed colours already and are copied as they are. Pixels with no data behind them
        /// are painted emptyFill.
        /// </summary>
        public static void FillBufferWithFrame(this Span<int> buffer, Rect dataArea, int fullWidth, int[] data, ColorPalette colorPalette, Color emptyFill)
        {
            var left = (int)dataArea.X;
            var top = (int)dataArea.Y;
            var width = (int)dataArea.Width;
            var height = (int)dataArea.Height;
            var empty = ToPremultipliedArgb(emptyFill);

            if (width <= 0 || height <= 0)
            {
                return;
            }

            if (data is null)
            {
                buffer.Slice(0, Math.Min(buffer.Length, width * height)).Fill(empty);
                return;
            }

            // The palette's colours are packed once, so each pixel costs one index lookup.
            int[] packedColors = null;
            if (colorPalette != null)
            {
                var colors = colorPalette.GetColors();
                packedColors = new int[colors.Length];
                for (var i = 0; i < colors.Length; i++)
                {
                    packedColors[i] = colors[i].FullAlphaCombined;
                }
            }

            var target = 0;
            for (var y = top; y < top + height; y++)
            {
                var rowStart = y * fullWidth;
                for (var x = left; x < left + width; x++)
                {
                    if (target >= buffer.Length)
                    {
                        return;
                    }

                    var source = rowStart + x;
                    if (y < 0 || x < 0 || x >= fullWidth || source >= data.Length)
                    {
                        buffer[target++] = empty;
                        continue;
                    }

                    var value = data[source];
                    buffer[target++] = packedColors is null
                        ? value
                        : packedColors[colorPalette.GetColorIndex((double)value - colorPalette.Offset)];
                }
            }
        }

        /// <summary>
        /// The palette entry for an intensity (a pixel value less the subtraction offset). Below
        /// MinValue it is the first entry; at or above MaxValue the last; in between the inner
        /// entries split the range into bands of Step, the lowest band on entry 1. For example,
        /// with 66 entries, MinValue 0 and Step 63.75, intensity 100 gives entry 2.
        /// </summary>
        public static int GetColorIndex(this ColorPalette colorPalette, double intensity)
        {
            var last = colorPalette.ColorsCount - 1;

            if (double.IsNaN(intensity) || intensity < colorPalette.MinValue)
            {
                return 0;
            }

            if (intensity >= colorPalette.MaxValue)
            {
                return Math.Max(last, 0);
            }

            var band = (intensity - colorPalette.MinValue) / colorPalette.Step;
            var index = band < last ? 1 + (int)band : last;

            // Palettes of fewer than three entries have no inner entries.
            return Math.Max(Math.Min(index, last - 1), 0);
        }

        /// <summary>
        /// The intensity at which a palette entry begins: MinValue for the first two entries, then
        /// one Step per entry, and MaxValue for the last.
        /// </summary>
        internal static int GetIntensityForColorIndex(this ColorPalette colorPalette, int index)
        {
            if (index <= 1)
            {
                return colorPalette.MinValue;
            }

            if (index >= colorPalette.ColorsCount - 1)
            {
                return colorPalette.MaxValue;
            }

            return colorPalette.MinValue + (int)Math.Round((index - 1) * colorPalette.Step);
        }

        /// <summary>
        /// Pbgra32 stores each colour channel already multiplied by alpha.
        /// </summary>
        private static int ToPremultipliedArgb(Color color)
        {
            var r = color.R * color.A / 255;
            var g = color.G * color.A / 255;
            var b = color.B * color.A / 255;

            return (color.A << 24) | (r << 16) | (g << 8) | b;
        }
    }
}

// Stands in for DevExpress.Xpf.Charts.ChartControl: a chart that draws nothing. It can be laid out,
// saved and loaded (it keeps no chart layout of its own) and exported as an image of what it shows.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.XtraPrinting;

namespace DevExpress.Xpf.Charts
{
    public class ChartControl : Control
    {
        private const double DEFAULT_DPI = 96;

        /// <summary>
        /// The stand-in has no diagram or series to keep, so nothing is written.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
        }

        /// <summary>
        /// Reads what SaveToStream wrote: nothing.
        /// </summary>
        public void LoadFromStream(Stream stream)
        {
        }

        /// <summary>
        /// Lays the chart out at its Width and Height (its actual size when those are unset) and
        /// writes it as a PNG at options.Resolution DPI. The stream is left at the start of the
        /// image, so it can be read straight away.
        /// </summary>
        public void ExportToImage(Stream stream, ImageExportOptions options)
        {
            var size = new Size(
                double.IsNaN(Width) ? ActualWidth : Width,
                double.IsNaN(Height) ? ActualHeight : Height);

            Measure(size);
            Arrange(new Rect(size));
            UpdateLayout();

            var bitmap = new RenderTargetBitmap(
                (int)Math.Ceiling(size.Width * options.Resolution / DEFAULT_DPI),
                (int)Math.Ceiling(size.Height * options.Resolution / DEFAULT_DPI),
                options.Resolution,
                options.Resolution,
                PixelFormats.Pbgra32);
            bitmap.Render(this);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            var start = stream.Position;
            encoder.Save(stream);
            stream.Position = start;
        }
    }
}

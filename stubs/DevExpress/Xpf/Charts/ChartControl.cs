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
    public partial class ChartControl : Control
    {
        private const double DEFAULT_DPI = 96;

        /// <summary>
        /// Writes the diagram's kind and its series' kinds (the stand-in keeps no other layout).
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            SaveDiagram(stream);
        }

        /// <summary>
        /// Reads what SaveToStream wrote: a new diagram with new series of the same kinds.
        /// </summary>
        public void LoadFromStream(Stream stream)
        {
            LoadDiagram(stream);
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

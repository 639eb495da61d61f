// Stands in for DevExpress.Xpf.Charts.ChartControl: a chart that draws nothing. It holds its
// diagram, can be laid out, saved and loaded (the layout kept is the diagram's type and its series'
// types, in order), asks which cursor to show over it, and is exported as an image of what it shows.
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.XtraPrinting;

namespace DevExpress.Xpf.Charts
{
    [ContentProperty(nameof(Diagram))]
    public class ChartControl : Control
    {
        private const double DEFAULT_DPI = 96;
        private Diagram _diagram;

        public event QueryChartCursorEventHandler QueryChartCursor;

        public Diagram Diagram
        {
            get => _diagram;
            set
            {
                if (_diagram != null) RemoveLogicalChild(_diagram);
                _diagram = value;
                if (_diagram != null) AddLogicalChild(_diagram);
            }
        }

        /// <summary>
        /// What lies under the point; the stand-in draws no points, so none is hit.
        /// </summary>
        public ChartHitInfo CalcHitInfo(Point point)
        {
            return new ChartHitInfo();
        }

        /// <summary>
        /// Writes the layout: the diagram's type and then each series' type, one a line.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            var writer = new StreamWriter(stream);
            if (Diagram != null)
            {
                writer.WriteLine(Diagram.GetType().AssemblyQualifiedName);
                foreach (var series in Diagram.Series)
                {
                    writer.WriteLine(series.GetType().AssemblyQualifiedName);
                }
            }

            writer.Flush();
        }

        /// <summary>
        /// Builds the diagram and series that SaveToStream wrote, without their data sources.
        /// </summary>
        public void LoadFromStream(Stream stream)
        {
            var reader = new StreamReader(stream);
            var lines = reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length == 0)
            {
                Diagram = null;
                return;
            }

            var diagram = (Diagram)Activator.CreateInstance(Type.GetType(lines[0], true));
            foreach (var line in lines.Skip(1))
            {
                diagram.Series.Add((Series)Activator.CreateInstance(Type.GetType(line, true)));
            }

            Diagram = diagram;
        }

        protected override System.Collections.IEnumerator LogicalChildren =>
            (_diagram == null ? Enumerable.Empty<object>() : new object[] { _diagram }).GetEnumerator();

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var args = new QueryChartCursorEventArgs(e.GetPosition(this));
            QueryChartCursor?.Invoke(this, args);
            Cursor = args.Handled ? args.Cursor : null;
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

// Stands in for the diagram, series, hit test and cursor query of DevExpress.Xpf.Charts.ChartControl
// (they draw nothing; the series keep their data source).
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace DevExpress.Xpf.Charts
{
    [ContentProperty(nameof(Diagram))]
    public partial class ChartControl
    {
        public static readonly DependencyProperty DiagramProperty = DependencyProperty.Register(
            nameof(Diagram), typeof(Diagram), typeof(ChartControl), new PropertyMetadata(null, OnDiagramChanged));

        public Diagram Diagram
        {
            get => (Diagram)GetValue(DiagramProperty);
            set => SetValue(DiagramProperty, value);
        }

        /// <summary>
        /// Asked which mouse cursor to show over the chart.
        /// </summary>
        public event QueryChartCursorEventHandler QueryChartCursor;

        /// <summary>
        /// What lies under a point of the chart: the stand-in draws no points, so no series point.
        /// </summary>
        public ChartHitInfo CalcHitInfo(Point point)
        {
            return new ChartHitInfo();
        }

        protected override void OnQueryCursor(QueryCursorEventArgs e)
        {
            var args = new QueryChartCursorEventArgs(e.GetPosition(this)) { Cursor = e.Cursor };
            QueryChartCursor?.Invoke(this, args);
            if (args.Handled)
            {
                e.Cursor = args.Cursor;
                e.Handled = true;
            }

            base.OnQueryCursor(e);
        }

        private static void OnDiagramChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (ChartControl)d;
            if (e.OldValue is Diagram oldDiagram)
            {
                chart.RemoveLogicalChild(oldDiagram);
            }

            if (e.NewValue is Diagram newDiagram)
            {
                chart.AddLogicalChild(newDiagram);
            }
        }

        private void SaveDiagram(Stream stream)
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

        private void LoadDiagram(Stream stream)
        {
            var lines = new StreamReader(stream).ReadToEnd()
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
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
    }

    public delegate void QueryChartCursorEventHandler(object sender, QueryChartCursorEventArgs e);

    public class QueryChartCursorEventArgs : EventArgs
    {
        public QueryChartCursorEventArgs(Point position)
        {
            Position = position;
        }

        public Point Position { get; }

        public Cursor Cursor { get; set; }

        public bool Handled { get; set; }
    }

    public class ChartHitInfo
    {
        public SeriesPoint SeriesPoint { get; }
    }

    public class SeriesPoint
    {
    }

    public enum ElementSelectionMode
    {
        None,
        Single
    }
}

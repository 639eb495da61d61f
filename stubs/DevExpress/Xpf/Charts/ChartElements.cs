// Stands in for the DevExpress.Xpf.Charts diagram and series elements (Diagram, XYDiagram2D, Pane,
// Series, SplineSeries2D, PointSeries2D, SeriesPoint): they hold their data source and series as
// XAML gives them, inherit the chart's data context, and draw nothing.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/charts", "DevExpress.Xpf.Charts")]

namespace DevExpress.Xpf.Charts
{
    /// <summary>
    /// A diagram: the series it shows, in the order given.
    /// </summary>
    [ContentProperty(nameof(Series))]
    public abstract class Diagram : FrameworkElement
    {
        protected Diagram()
        {
            Series = new ObservableCollection<Series>();
            Series.CollectionChanged += OnSeriesChanged;
        }

        public ObservableCollection<Series> Series { get; }

        private void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Series are logical children, so their bindings see the chart's data context.
            if (e.OldItems != null)
            {
                foreach (Series series in e.OldItems)
                {
                    RemoveLogicalChild(series);
                }
            }

            if (e.NewItems != null)
            {
                foreach (Series series in e.NewItems)
                {
                    AddLogicalChild(series);
                }
            }
        }
    }

    public class XYDiagram2D : Diagram
    {
        public Pane DefaultPane { get; set; }
    }

    public class Pane : FrameworkElement
    {
    }

    /// <summary>
    /// A series: the data source its points come from.
    /// </summary>
    public abstract class Series : FrameworkElement
    {
        public static readonly DependencyProperty DataSourceProperty =
            DependencyProperty.Register(nameof(DataSource), typeof(object), typeof(Series), new PropertyMetadata(null));

        public object DataSource
        {
            get => GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }
    }

    public class SplineSeries2D : Series
    {
    }

    public class PointSeries2D : Series
    {
    }

    /// <summary>
    /// A point of a series.
    /// </summary>
    public class SeriesPoint
    {
    }

    /// <summary>
    /// What lies under a point of the chart.
    /// </summary>
    public class ChartHitInfo
    {
        /// <summary>
        /// The series point under the point; null when there is none.
        /// </summary>
        public SeriesPoint SeriesPoint { get; set; }
    }

    /// <summary>
    /// Asks which cursor to show over a point of the chart; a handler that sets Handled picks
    /// Cursor.
    /// </summary>
    public class QueryChartCursorEventArgs : System.EventArgs
    {
        public QueryChartCursorEventArgs(Point position)
        {
            Position = position;
        }

        public Point Position { get; }

        public System.Windows.Input.Cursor Cursor { get; set; }

        public bool Handled { get; set; }
    }

    public delegate void QueryChartCursorEventHandler(object sender, QueryChartCursorEventArgs e);
}

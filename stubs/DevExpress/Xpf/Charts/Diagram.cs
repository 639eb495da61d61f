// Stands in for the DevExpress.Xpf.Charts diagrams and series: they hold the series and each
// series' data source, and draw nothing.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Markup;

namespace DevExpress.Xpf.Charts
{
    [ContentProperty(nameof(Series))]
    public abstract class Diagram : FrameworkContentElement
    {
        protected Diagram()
        {
            // The series are logical children, so their bindings see the chart's data context.
            Series = new ObservableCollection<Series>();
            ((ObservableCollection<Series>)Series).CollectionChanged += (s, e) =>
            {
                foreach (Series removed in e.OldItems ?? new Series[0])
                {
                    RemoveLogicalChild(removed);
                }

                foreach (Series added in e.NewItems ?? new Series[0])
                {
                    AddLogicalChild(added);
                }
            };
        }

        public Collection<Series> Series { get; }
    }

    public class XYDiagram2D : Diagram
    {
        public Pane DefaultPane { get; set; }
    }

    public class Pane : FrameworkContentElement
    {
    }

    public abstract class Series : FrameworkContentElement
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(
            nameof(DataSource), typeof(object), typeof(Series));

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
}

/*
 * A chart control that can render a copy of itself to a bitmap for export, and that registers
 * itself with its view model when a matching data context arrives. Export builds an offscreen
 * chart and binds its four series again: the first two to FitPoints and the last two to
 * CausticPoints. A cursor handler shows a hand whenever the pointer is over a series point.
 */
namespace BeamPeek.UI.Controls
{
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;

    using BeamPeek.UI.ViewModels;

    using EvsaLix.UI;

    using DevExpress.Xpf.Charts;

    public partial class BPCausticDisplayControl : UserControl, IImageExportable
    {
        public BPCausticDisplayControl()
        {
            InitializeComponent();
            // Subscribing here lets any later data context, including one set long after
            // construction, hand this control to its view model as the export target.
            DataContextChanged += DataContextChanges;
        }

        public Task<BitmapSource> ExportImage(DisplayExportOptions options)
        {
            return ReportChart.RenderOffscreen(options, offsreenChart =>
            {
                // The offscreen copy needs its series data sources bound again. Indexes 0 and 1
                // take FitPoints and 2 and 3 take CausticPoints, so the chart's series order must
                // stay in step with these indexes.
                BindingOperations.SetBinding(offsreenChart.Diagram.Series[0], Series.DataSourceProperty, new Binding("FitPoints"));
                BindingOperations.SetBinding(offsreenChart.Diagram.Series[1], Series.DataSourceProperty, new Binding("FitPoints"));
                BindingOperations.SetBinding(offsreenChart.Diagram.Series[2], Series.DataSourceProperty, new Binding("CausticPoints"));
                BindingOperations.SetBinding(offsreenChart.Diagram.Series[3], Series.DataSourceProperty, new Binding("CausticPoints"));
            });
        }
        
        private void CausticChart_OnQueryChartCursor(object sender, QueryChartCursorEventArgs e)
        {
            ChartControl mBoxProfileChart = sender as ChartControl;
            // The hit test runs at the pointer position. Only a hit on a series point sets the
            // hand cursor and marks the event handled; anywhere else the chart keeps its default
            // cursor.
            ChartHitInfo hitInfo = mBoxProfileChart?.CalcHitInfo(e.Position);
            if (hitInfo?.SeriesPoint != null)
            {
                e.Cursor = Cursors.Hand;
                e.Handled = true;
            }
        }

        private void DataContextChanges(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a CausticDisplayViewModel receives this control; a null or any other data
            // context does nothing.
            if (e.NewValue is CausticDisplayViewModel viewModel)
            {
                viewModel.AttachExportable(this);
            }
        }
    }
}

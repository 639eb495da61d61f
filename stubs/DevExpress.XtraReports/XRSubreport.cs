// Stands in for DevExpress.XtraReports.UI.XRSubreport: a place on a report that shows another
// report (ReportSource).
namespace DevExpress.XtraReports.UI
{
    public class XRSubreport
    {
        public XtraReport ReportSource { get; set; }
    }
}

using DevExpress.XtraReports.UI;

namespace BeamPeek.UI
{
    /// <summary>
    /// The BeamPeek report: the run's values and images (a BeamPeekReportData), then the laser and
    /// frame results as subreports.
    /// </summary>
    public class BeamPeekReport : XtraReport
    {
        public BeamPeekReport()
        {
            DisplayName = "BeamPeek Report";
            Subreports.Add(LaserSubreport);
            Subreports.Add(FrameSubreport);
        }

        public XRSubreport LaserSubreport { get; } = new XRSubreport();

        public XRSubreport FrameSubreport { get; } = new XRSubreport();
    }
}

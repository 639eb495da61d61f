using System.Collections.Generic;
using DevExpress.XtraReports.UI;

namespace BeamPeek.UI
{
    /// <summary>
    /// A table of result rows under a title.
    /// </summary>
    public class ResultsSubreport : XtraReport
    {
        public ResultsSubreport(string title, IList<ReportResultsInfo> results)
        {
            DisplayName = title;
            DataSource = results;
        }
    }
}

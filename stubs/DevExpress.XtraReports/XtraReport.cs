// Stands in for DevExpress.XtraReports.UI.XtraReport, the DevExpress report: a report keeps its
// data source and subreports and ExportToPdf writes them to a PDF file through PDFsharp. There is
// no designer layout: each data item's values are written as "name: value" lines, its images are
// drawn, a list of plain rows is written as a table, then each subreport follows.
using System;
using System.Collections.Generic;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport : IDisposable
    {
        /// <summary>
        /// The report's title, written at the top of its part of the PDF.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The data the report shows: one object, or a list of objects.
        /// </summary>
        public object DataSource { get; set; }

        /// <summary>
        /// The subreports placed on the report, written after its own data in this order.
        /// </summary>
        protected IList<XRSubreport> Subreports { get; } = new List<XRSubreport>();

        internal IEnumerable<XRSubreport> GetSubreports()
        {
            return Subreports;
        }

        /// <summary>
        /// Writes the report, with its subreports, to a PDF file (replaced if it exists).
        /// </summary>
        public void ExportToPdf(string path)
        {
            using (var writer = new PdfReportWriter())
            {
                writer.Write(this);
                writer.Save(path);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

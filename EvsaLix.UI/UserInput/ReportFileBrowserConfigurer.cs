using Microsoft.Win32;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// A file dialog for PDF reports.
    /// </summary>
    public class ReportFileBrowserConfigurer : IFileBrowserConfigurer
    {
        public void Configure(FileDialog dialog)
        {
            dialog.Filter = "PDF files (*.pdf)|*.pdf";
            dialog.DefaultExt = ".pdf";
            dialog.AddExtension = true;
        }
    }
}

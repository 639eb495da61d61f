using Microsoft.Win32;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// A file dialog for CSV files.
    /// </summary>
    public class CsvFileBrowserConfigurer : IFileBrowserConfigurer
    {
        public void Configure(FileDialog dialog)
        {
            dialog.Filter = "CSV files (*.csv)|*.csv";
            dialog.DefaultExt = ".csv";
            dialog.AddExtension = true;
        }
    }
}

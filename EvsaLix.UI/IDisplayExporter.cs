using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace EvsaLix.UI
{
    /// <summary>
    /// Exports an application's displays as images, e.g. for a report.
    /// </summary>
    public interface IDisplayExporter
    {
        Task<BitmapSource> ExportCausticDisplay(DisplayExportOptions options);

        Task<BitmapSource> ExportFrameImage(DisplayExportOptions options);

        Task<BitmapSource> ExportThreeDimensionalDisplay(DisplayExportOptions options);

        Task<BitmapSource> ExportTwoDimensionalDisplay(DisplayExportOptions options);
    }
}

using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace EvsaLix.UI
{
    /// <summary>
    /// A display that can render itself to an image.
    /// </summary>
    public interface IImageExportable
    {
        Task<BitmapSource> ExportImage(DisplayExportOptions options);
    }
}

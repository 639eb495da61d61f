using Microsoft.Win32;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// A file dialog for TIFF images.
    /// </summary>
    public class TiffFileBrowserConfigurer : IFileBrowserConfigurer
    {
        public void Configure(FileDialog dialog)
        {
            dialog.Filter = "TIFF images (*.tif;*.tiff)|*.tif;*.tiff";
            dialog.DefaultExt = ".tif";
            dialog.AddExtension = true;
        }
    }
}

using Microsoft.Win32;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// Sets up a file dialog for one kind of file.
    /// </summary>
    public interface IFileBrowserConfigurer
    {
        void Configure(FileDialog dialog);
    }
}

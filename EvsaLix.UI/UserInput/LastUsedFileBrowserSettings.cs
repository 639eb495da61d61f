using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// File dialog settings that open the dialog in the folder last used.
    /// </summary>
    public class LastUsedFileBrowserSettings : FileBrowserSettings
    {
        public LastUsedFileBrowserSettings(IDirectState appSettings, IFileSystem fileSystem, SettingPath path)
            : base(appSettings, fileSystem, path)
        {
        }
    }
}

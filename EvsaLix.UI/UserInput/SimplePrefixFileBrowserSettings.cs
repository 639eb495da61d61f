using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// File dialog settings whose suggested file name is the prefix.
    /// </summary>
    public class SimplePrefixFileBrowserSettings : FileBrowserSettings
    {
        public SimplePrefixFileBrowserSettings(IDirectState appSettings, IFileSystem fileSystem, SettingPath path, string prefix)
            : base(appSettings, fileSystem, path)
        {
            Prefix = prefix;
        }

        public string Prefix { get; }
    }
}

using System;
using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// File dialog settings kept in the app settings under a path: the folder last browsed.
    /// </summary>
    public class FileBrowserSettings : IFileBrowserSettings
    {
        public FileBrowserSettings(IDirectState appSettings, IFileSystem fileSystem, SettingPath path)
        {
            AppSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            Path = path ?? throw new ArgumentNullException(nameof(path));
        }

        public IDirectState AppSettings { get; }

        public IFileSystem FileSystem { get; }

        public SettingPath Path { get; }
    }
}

using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// What a file dialog remembers between uses (such as the folder last browsed), and where.
    /// </summary>
    public interface IFileBrowserSettings
    {
        IDirectState AppSettings { get; }

        IFileSystem FileSystem { get; }

        SettingPath Path { get; }
    }
}

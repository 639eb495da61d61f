namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// Where the user interface keeps its state: the application settings, the settings of the
    /// current setup, and the file system.
    /// </summary>
    public interface IPersisterSelector
    {
        IDirectState AppSettings { get; }

        ISubscribableState Setup { get; }

        IFileSystem FileSystem { get; }
    }
}

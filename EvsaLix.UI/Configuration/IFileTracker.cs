namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// A file proxy that knows the current file and keeps the recently used ones.
    /// </summary>
    public interface IFileTracker : IFileProxy
    {
        /// <summary>
        /// The file last loaded or saved; null before any.
        /// </summary>
        string CurrentFile { get; }

        RecentFileList RecentFiles { get; }

        /// <summary>
        /// The proxy that does the loading and saving.
        /// </summary>
        IFileProxy TrackingProxy { get; }
    }
}

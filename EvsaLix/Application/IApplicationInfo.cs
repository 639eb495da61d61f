namespace EvsaLix.Application
{
    /// <summary>
    /// What the running program is.
    /// </summary>
    public interface IApplicationInfo
    {
        ApplicationTypes ApplicationType { get; }

        IVersionInfo VersionInfo { get; }

        /// <summary>
        /// The program's setup (settings) files.
        /// </summary>
        ApplicationFileInfo SetupFileInfo { get; }

        /// <summary>
        /// The program's measurement data files.
        /// </summary>
        ApplicationFileInfo DataFileInfo { get; }
    }
}

namespace EvsaLix.Application
{
    /// <summary>
    /// Which program is running, and its versions.
    /// </summary>
    public interface IApplicationInfo
    {
        ApplicationTypes ApplicationType { get; }

        IVersionInfo VersionInfo { get; }
    }
}

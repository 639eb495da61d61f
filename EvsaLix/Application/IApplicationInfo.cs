namespace EvsaLix.Application
{
    /// <summary>
    /// What the running program is.
    /// </summary>
    public interface IApplicationInfo
    {
        ApplicationTypes ApplicationType { get; }

        IVersionInfo VersionInfo { get; }
    }
}

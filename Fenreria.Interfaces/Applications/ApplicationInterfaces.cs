namespace Fenreria.Interfaces.Applications
{
    /// <summary>
    /// Trunk keys of the application level.
    /// </summary>
    public enum ApplicationInterfaces
    {
        /// <summary>The running program's IApplicationInfo.</summary>
        DeviceGUID
    }

    /// <summary>
    /// Keys of a saved state that name the program that wrote it.
    /// </summary>
    public enum ApplicationVersionState
    {
        ApplicationType
    }
}

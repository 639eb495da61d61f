namespace Fenreria.Interfaces.Setup
{
    /// <summary>
    /// Keys of the settings files on the application trunk.
    /// </summary>
    public enum PersisterInterfaces
    {
        /// <summary>The settings file (IPersistSettings).</summary>
        IPersistSettings,
    }
}

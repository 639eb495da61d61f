namespace EvsaLix.Configuration
{
    /// <summary>
    /// How settings are loaded.
    /// </summary>
    public sealed class SettingsLoadOptions
    {
    }
}

namespace EvsaLix.Configuration
{
    /// <summary>
    /// How settings are saved.
    /// </summary>
    public sealed class SettingsSaveOptions
    {
    }
}

namespace Fenreria.Interfaces.Settings
{
    /// <summary>Keys of the percent-of-total clip settings node.</summary>
    public enum PercentTotalClipSettings
    {
        PercentTotalClipValue,
    }
}

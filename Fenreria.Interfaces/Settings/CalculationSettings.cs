namespace Fenreria.Interfaces.Settings
{
    /// <summary>Keys of the percent-of-total clip settings node.</summary>
    public enum PercentTotalClipSettings
    {
        PercentTotalClipValue,
    }

    /// <summary>Keys of the programmable smallest aperture settings node.</summary>
    public enum SmallestApertureSettings
    {
        SmallestApertureValue,
    }
}

namespace Fenreria.Interfaces.RawDataSource.Config
{
    /// <summary>
    /// How the taps of a multi-tap sensor were combined for a frame.
    /// </summary>
    public enum MultiTapStatus
    {
        NoMetadata,
    }
}

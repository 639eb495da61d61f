namespace Fenreria.Interfaces.RawDataSource.Config
{
    /// <summary>
    /// The edge of the trigger input that starts a frame: rising (Positive) or falling (Negative).
    /// </summary>
    public enum TriggerPolarity
    {
        Positive,
        Negative,
    }
}

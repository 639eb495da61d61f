namespace Fenreria.Interfaces.RawDataSource
{
    /// <summary>
    /// How binned pixels are combined.
    /// </summary>
    public enum BinType
    {
        Unsigned
    }
}

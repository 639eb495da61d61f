namespace Fenreria.Interfaces.RawDataSource
{
    /// <summary>
    /// How a camera encodes a pixel.
    /// </summary>
    public enum DataEncoding
    {
        Intel_8,
        Intel_16
    }
}

namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Names one data source (camera) a data server offers.
    /// </summary>
    public interface IDSInfo
    {
        /// <summary>
        /// The camera model.
        /// </summary>
        string DataSourceName { get; }

        string ModelNumber { get; }

        string SerialNumber { get; }

        /// <summary>
        /// The name it is shown by (tile, window caption), with its serial number when asked.
        /// </summary>
        string DisplayName(bool withSerialNumber);
    }
}

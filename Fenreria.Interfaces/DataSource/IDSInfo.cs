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
    }
}

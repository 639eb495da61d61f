using System;

namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// A data source's name and serial number, copied across a process boundary. Two are equal
    /// when both name and serial are.
    /// </summary>
    [Serializable]
    public class DSInfo : IDSInfo
    {
        public DSInfo(string dataSourceName, string serialNumber)
        {
            DataSourceName = dataSourceName;
            SerialNumber = serialNumber;
        }

        public string DataSourceName { get; }

        public string SerialNumber { get; }

        /// <summary>
        /// The data source name names the model.
        /// </summary>
        public string ModelNumber => DataSourceName;

        public string DisplayName(bool withSerialNumber) => withSerialNumber && !string.IsNullOrEmpty(SerialNumber) ? ToString() : DataSourceName;

        public override bool Equals(object obj)
        {
            return obj is IDSInfo other && other.DataSourceName == DataSourceName && other.SerialNumber == SerialNumber;
        }

        public override int GetHashCode()
        {
            return (DataSourceName ?? string.Empty).GetHashCode() ^ (SerialNumber ?? string.Empty).GetHashCode();
        }

        public override string ToString() => $"{DataSourceName} #{SerialNumber}";
    }
}

using System;

namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// A data source's name and serial number, copied across a process boundary.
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

        public override string ToString() => $"{DataSourceName} #{SerialNumber}";
    }
}

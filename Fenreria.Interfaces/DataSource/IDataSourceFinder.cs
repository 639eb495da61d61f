using System.Collections.Generic;

namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Lists the data sources the data servers offer.
    /// </summary>
    public interface IDataSourceFinder
    {
        IReadOnlyList<IDSInfo> LastEnumeratedDataSources { get; }

        IList<string> EnumerateComputersOnNetwork(string domain);

        /// <summary>
        /// The data sources of this computer.
        /// </summary>
        IList<IDSInfo> EnumerateDataSources();

        IList<IDSInfo> EnumerateDataSources(string computer);
    }
}

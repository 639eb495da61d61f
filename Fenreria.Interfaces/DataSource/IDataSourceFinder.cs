using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Lists the data sources the data servers offer.
    /// </summary>
    public interface IDataSourceFinder : ISupportServerChange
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

using System.Collections.Generic;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataServer
{
    /// <summary>
    /// What a data-source assembly (Fenreria.Source.*.dll) offers the data server that loads it:
    /// its cameras, and each camera's trunk.
    /// </summary>
    public interface IRawDataSourceProvider
    {
        IList<IDSInfo> EnumerateDataSources();

        ICoreLogicTrunk CreateRawDataSourceTrunk(IDSInfo dataSourceInfo);
    }
}

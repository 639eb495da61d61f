using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Told when a finder has enumerated the data sources again.
    /// </summary>
    public interface IDataSourceFinderChange : IServerChange
    {
        void DataSourcesEnumerated(object sender);
    }
}

using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Told around a data source change of an ISourceSelectConnect (the sender).
    /// </summary>
    public interface IDataSourceChange : IServerChange
    {
        void DataSourceChanging(object sender);

        void DataSourceChanged(object sender);

        void DataSourceChangeFailed(object sender);
    }
}

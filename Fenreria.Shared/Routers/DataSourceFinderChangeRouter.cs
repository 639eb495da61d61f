using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each enumeration of a data source finder (the sender) as an event.
    /// </summary>
    public class DataSourceFinderChangeRouter : SingletonRefObject, IDataSourceFinderChange
    {
        public event Void_Object DataSourcesEnumerated;

        void IDataSourceFinderChange.DataSourcesEnumerated(object sender) => DataSourcesEnumerated?.Invoke(sender);
    }
}

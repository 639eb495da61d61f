/*
 * Turns each IDataSourceChange call into its matching event with the same sender. The
 * null-conditional invoke makes a call with no subscriber a no-op.
 */
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Events;
using Fenreria.TreePattern;

namespace Fenreria.Shared
{
    /// <summary>
    /// Raises each data source change call as an event.
    /// </summary>
    public class DataSourceChangeRouter : SingletonRefObject, IDataSourceChange
    {
        public event Void_Object DSChanging;

        public event Void_Object DSChanged;

        public event Void_Object DSChangeFailed;

        /// <summary>
        /// Handlers run synchronously on the caller's thread before this returns.
        /// </summary>
        public void DataSourceChanging(object sender) => DSChanging?.Invoke(sender);

        public void DataSourceChanged(object sender) => DSChanged?.Invoke(sender);

        public void DataSourceChangeFailed(object sender) => DSChangeFailed?.Invoke(sender);
    }
}

/*
 * Gets a list of load tasks for a raw data source, and each task starts when Run is called.
 */
using Fenreria.Interfaces.RawDataSource;
using System.Collections.Generic;

namespace Fenreria.UI.Client.Views.DataSource
{
    public interface IDataSourceLoadTask
    {
        void Run();
    }

    public interface IDataSourceTaskFactory
    {
        IReadOnlyList<IDataSourceLoadTask> GetTasks(IRawDataSource rawDataSource);
    }
}

/*
 * Shutdown handler that disables capture on the data source controller when asked whether shutdown
 * should be cancelled. It never cancels the shutdown, and its shutdown step does nothing.
 */
namespace Fenreria.UI.Client.Configuration
{
    using System.Threading.Tasks;
    using EvsaLix.Configuration;
    using EvsaLix.UI;
    using Fenreria.UI.Client.Controllers;
    public class DataSourceStopShutdownHandler : IShutdownHandler
    {
        private readonly IDataSourceController _dataSourceController;

        public DataSourceStopShutdownHandler(IDataSourceController dataSourceController)
        {
            _dataSourceController = dataSourceController;
        }
        public Task HandleShutdown(ShutdownNotification notification)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returning false lets the shutdown go ahead. Disabling capture is a side effect of this
        /// check.
        /// </summary>
        public Task<bool> ShouldCancelShutdown(ShutdownNotification request)
        {
            this._dataSourceController.DisableCapture();
            return Task.FromResult(false);
        }
    }
}

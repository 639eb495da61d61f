/*
 * Contract for a setup file proxy that also exposes a state broadcaster and a data source
 * controller.
 */
using EvsaLix.Results;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Fenreria.UI.Client.Controllers;

namespace Fenreria.UI.Client.Configuration
{
    public interface ISetupPersistenceManager : EvsaLix.UI.Configuration.IFileProxy
    {
        IStateBroadcaster StateBroadcaster { get; }
        IDataSourceController DataSourceController { get; }

        void SaveDataSourceState();

        /// <summary>
        /// Takes a file path to compare the setup against.
        /// </summary>
        bool SetupDiffersFrom(string file);
    }
}

using System.Collections.Generic;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataServer
{
    /// <summary>
    /// The server that holds the cameras (data sources) installed on a computer.
    /// </summary>
    public interface IDataServer
    {
        IList<IDSInfo> EnumerateDataSources();

        /// <summary>
        /// The camera's trunk, null when the server holds no such camera.
        /// </summary>
        ICoreLogicTrunk Connect(IDSInfo dataSourceInfo);

        void Disconnect(IDSInfo dataSourceInfo);
    }
}

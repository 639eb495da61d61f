using System;
using System.Configuration;
using Fenreria.Interfaces.DataServer;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// Reaches the data server in this process: the server type is named by the application
    /// setting "DataServerType" (an assembly-qualified type name), by default the data server
    /// assembly installed beside the program. The server is made on first use and shared.
    /// </summary>
    public class ConsoleChannel : IConsoleChannel
    {
        public const string DataServerTypeSetting = "DataServerType";

        private const string DefaultDataServerType = "Fenreria.DataServer.DataServer, Fenreria.DataServer";

        private readonly string _serverTypeName;
        private IDataServer _dataServer;

        public ConsoleChannel(string serverTypeName)
        {
            _serverTypeName = serverTypeName;
        }

        public static ConsoleChannel Default { get; } =
            new ConsoleChannel(ConfigurationManager.AppSettings[DataServerTypeSetting] ?? DefaultDataServerType);

        public IDataServer DataServer
        {
            get
            {
                lock (this)
                {
                    return _dataServer ?? (_dataServer = (IDataServer)Activator.CreateInstance(
                        Type.GetType(_serverTypeName, true)));
                }
            }
        }
    }
}

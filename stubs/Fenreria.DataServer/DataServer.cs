// Stands in for the data server (console service) that holds the cameras of a computer. It
// serves the data sources installed beside it: every Fenreria.Source.*.dll in its folder whose
// public IRawDataSourceProvider classes it can make, each connected camera handing out the power
// meters installed beside it (POWERMETER_TRUNK). Programs reach it in their own process through
// ConsoleChannel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataServer
{
    /// <summary>
    /// Holds the installed cameras; a connected camera is the same one for every client until it
    /// is disconnected.
    /// </summary>
    public class DataServer : SingletonRefObject, IDataServer
    {
        private readonly List<IRawDataSourceProvider> _providers = new List<IRawDataSourceProvider>();
        private readonly Dictionary<string, ICoreLogicTrunk> _connected = new Dictionary<string, ICoreLogicTrunk>();
        private readonly PowerMeterTrunk _powerMeters;

        public DataServer() : this(Path.GetDirectoryName(typeof(DataServer).Assembly.Location))
        {
        }

        public DataServer(string directory)
        {
            _powerMeters = new PowerMeterTrunk(directory);
            foreach (var file in Directory.GetFiles(directory, "Fenreria.Source.*.dll"))
            {
                _providers.AddRange(Assembly.LoadFrom(file).GetExportedTypes()
                    .Where(t => typeof(IRawDataSourceProvider).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                    .Select(t => (IRawDataSourceProvider)Activator.CreateInstance(t)));
            }
        }

        public IList<IDSInfo> EnumerateDataSources()
        {
            return _providers.SelectMany(p => p.EnumerateDataSources()).ToList();
        }

        public ICoreLogicTrunk Connect(IDSInfo dataSourceInfo)
        {
            lock (_connected)
            {
                if (_connected.TryGetValue(Key(dataSourceInfo), out var trunk))
                    return trunk;

                foreach (var provider in _providers)
                {
                    var installed = provider.EnumerateDataSources().FirstOrDefault(ds => Key(ds) == Key(dataSourceInfo));
                    trunk = installed == null ? null : provider.CreateRawDataSourceTrunk(installed);
                    if (trunk == null)
                        continue;

                    trunk.AddInterfaceX("POWERMETER_TRUNK", _powerMeters);
                    return _connected[Key(dataSourceInfo)] = trunk;
                }

                return null;
            }
        }

        public void Disconnect(IDSInfo dataSourceInfo)
        {
            lock (_connected)
                _connected.Remove(Key(dataSourceInfo));
        }

        private static string Key(IDSInfo info) => info.DataSourceName + "#" + info.SerialNumber;
    }
}

/*
 * Finds data sources only on this machine. The computer list holds just its own name, and cameras
 * are asked of the console channel's data server only when the computer named is this one. Every
 * enumeration, even an empty one, replaces the stored list and then tells the listeners. A
 * listener refreshed later gets the same notice and reads whatever list is held at that time.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Application;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataSource;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Remoting
{
    /// <summary>
    /// Lists the data sources of the data server the console channel reaches; that server holds
    /// this computer's cameras, so other computers list none.
    /// </summary>
    public class DataSourceFinderProxy : IDataSourceFinder, ISupportServerChange
    {
        private readonly ServerChangeCollection<IDataSourceFinderChange> _callbacks = new ServerChangeCollection<IDataSourceFinderChange>();
        private readonly IConsoleChannel _channel;
        /// <summary>
        /// Empty until the first enumeration, so a listener refreshed before then reads no sources.
        /// </summary>
        private IReadOnlyList<IDSInfo> _last = new List<IDSInfo>();

        /// <param name="applicationInfo">The program asking; every program is offered the same cameras.</param>
        public DataSourceFinderProxy(IConsoleChannel channel, IApplicationInfo applicationInfo)
        {
            _channel = channel ?? throw new ArgumentNullException(nameof(channel));
        }

        public IReadOnlyList<IDSInfo> LastEnumeratedDataSources => _last;

        public IList<string> EnumerateComputersOnNetwork(string domain)
        {
            return new List<string> { Environment.MachineName };
        }

        public IList<IDSInfo> EnumerateDataSources()
        {
            return EnumerateDataSources(Environment.MachineName);
        }

        public IList<IDSInfo> EnumerateDataSources(string computer)
        {
            // The name is compared ignoring case, so "host" and "HOST" both reach the data server;
            // any other name gets an empty list without a call to the server.
            var found = string.Equals(computer, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                ? new List<IDSInfo>(_channel.DataServer.EnumerateDataSources())
                : new List<IDSInfo>();
            // Stored before the listeners are called, so a listener that reads
            // LastEnumeratedDataSources inside DataSourcesEnumerated sees this result. The same
            // list object is also returned, so a caller that changes it changes the stored list
            // too.
            _last = found;
            _callbacks.CallAll(cb => cb.DataSourcesEnumerated(this));
            return found;
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IDataSourceFinderChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IDataSourceFinderChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            (callback as IDataSourceFinderChange)?.DataSourcesEnumerated(this);
        }
    }
}

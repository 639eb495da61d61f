/*
 * Wraps another data source finder and passes each call through, except that enumerating data
 * sources can drop entries. Unless a registry flag on the local machine allows any camera, only
 * sources whose names are in a fixed model list are returned. The flag is read again on every
 * enumeration.
 */
namespace BeamPeek
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Fenreria.Interfaces.DataSource;
    using Fenreria.TreePattern.Interfaces;
    using Fenreria.Interfaces.ConsoleService;
    using Microsoft.Win32;

    public class BeamPeekDataSourceFinder : IDataSourceFinder, ISupportServerChange
    {
        /// <summary>
        /// Compared exactly, with case, against DataSourceName when filtering is on.
        /// </summary>
        static readonly List<string> Models = new List<string>
        {
            "SP932U", "BeamMaker"
        };

        private readonly IDataSourceFinder _dataSourceFinder;

        public BeamPeekDataSourceFinder(
            IDataSourceFinder dataSourceFinder)
        {
            if (dataSourceFinder == null)
            {
                throw new ArgumentNullException(nameof(dataSourceFinder));
            }
            this._dataSourceFinder = dataSourceFinder;
        }

        /// <summary>
        /// Taken from the wrapped finder, so it does not reflect the filtering done in
        /// EnumerateDataSources.
        /// </summary>
        public IReadOnlyList<IDSInfo> LastEnumeratedDataSources => this._dataSourceFinder.LastEnumeratedDataSources;

        public IList<string> EnumerateComputersOnNetwork(string domain)
        {
            return this._dataSourceFinder.EnumerateComputersOnNetwork(domain);
        }

        public IList<IDSInfo> EnumerateDataSources()
        {
            return EnumerateDataSources(Environment.MachineName);
        }

        public IList<IDSInfo> EnumerateDataSources(string computer)
        {
            bool anyCamera = false;
            // The key is opened on this machine whatever computer is passed; a missing key or
            // value leaves anyCamera false, so filtering is the default.
            using (RegistryKey restApi = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Fenreria\BeamXXX"))
            {
                if (restApi != null)
                {
                    object isAnyCamera = restApi.GetValue("AnyCamera");
                    if (isAnyCamera != null)
                    {
                        // A REG_DWORD value comes back as int; any nonzero number, such as 1,
                        // returns the full unfiltered list.
                        anyCamera = (int)isAnyCamera != 0;
                    }
                }
            }
            var dataSources = this._dataSourceFinder.EnumerateDataSources(computer);
            if (!anyCamera)
            {
                List<IDSInfo> conditionalModels =
                dataSources.Where(ds => Models.Contains(ds.DataSourceName)).ToList();
                return conditionalModels;
            }
            return dataSources;
        }

        public bool AddCallback(IServerChange callback)
        {
            // The wrapped finder must also implement ISupportServerChange, or this cast and the
            // two below throw InvalidCastException.
            return ((ISupportServerChange)this._dataSourceFinder).AddCallback(callback);
        }

        public void EventRefresh(IServerChange callback)
        {
            ((ISupportServerChange)this._dataSourceFinder).EventRefresh(callback);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return ((ISupportServerChange)this._dataSourceFinder).RemoveCallback(callback);
        }
    }
}

using System;
using System.Linq;
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;
using Fenreria.Interfaces.DataSource;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Shell.Composition;

namespace Fenreria.Profiler.UI
{
    /// <summary>
    /// What the start-up runner asks of the profiler: which kind of file the command line names
    /// (by the application's setup and data extensions), and connecting a camera when no file is
    /// given. Each camera connected is remembered in the application settings, so the next start
    /// connects it again if it is there, otherwise the first available.
    /// </summary>
    public sealed class ProfilerStartupSetupLoader : IStartupSetupLoader
    {
        private static readonly SettingPath LastDataSourcePath = SettingPath.Create("Startup", "LastDataSource");
        private const string ModelNumberKey = "ModelNumber";
        private const string SerialNumberKey = "SerialNumber";

        private readonly IApplicationInfo _applicationInfo;
        private readonly IAppSettings _appSettings;
        private readonly IDataSourceController _dataSourceController;

        public ProfilerStartupSetupLoader(IDataSourceController dataSourceController, IApplicationInfo applicationInfo, IAppSettings appSettings)
        {
            _dataSourceController = dataSourceController ?? throw new ArgumentNullException(nameof(dataSourceController));
            _applicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _dataSourceController.DataSourceSelected.Subscribe(ds =>
            {
                if (ds != null)
                {
                    _appSettings.SetValue(LastDataSourcePath, ModelNumberKey, ds.ModelNumber);
                    _appSettings.SetValue(LastDataSourcePath, SerialNumberKey, ds.SerialNumber);
                }
            });
        }

        /// <summary>
        /// Connects the source given; with none, the last one connected if it is available, else
        /// the first available (nothing when there is none).
        /// </summary>
        public void Connect(IDSInfo dSInfo)
        {
            if (dSInfo == null)
            {
                _dataSourceController.RefreshDataSources();
                var available = _dataSourceController.AvailableDataSources;
                _appSettings.TryGetValue(LastDataSourcePath, ModelNumberKey, out string modelNumber);
                _appSettings.TryGetValue(LastDataSourcePath, SerialNumberKey, out string serialNumber);
                dSInfo = available?.FirstOrDefault(ds => ds.ModelNumber == modelNumber && ds.SerialNumber == serialNumber)
                         ?? available?.FirstOrDefault();
            }

            if (dSInfo != null)
            {
                _dataSourceController.ConnectToDataSource(dSInfo);
            }
        }

        public PersistenceType? GetPersistenceType(string extension)
        {
            if (Matches(_applicationInfo.SetupFileInfo, extension))
            {
                return PersistenceType.Setup;
            }

            if (Matches(_applicationInfo.DataFileInfo, extension))
            {
                return PersistenceType.Snapshot;
            }

            return null;
        }

        /// <summary>
        /// Nothing to prepare: the data file is opened once the setup has loaded.
        /// </summary>
        public void PrepareForFileLoad()
        {
        }

        private static bool Matches(ApplicationFileInfo fileInfo, string extension)
        {
            return fileInfo != null && fileInfo.Extensions.Any(e => string.Equals(e.TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase));
        }
    }
}

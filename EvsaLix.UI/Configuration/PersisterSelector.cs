using System;
using EvsaLix.Configuration;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// The states of the program: the application settings, and the setup, data and data source
    /// states that travel with the state broadcasts of the keys "Setup", "Data" and
    /// "DataSource".
    /// </summary>
    public sealed class PersisterSelector : IPersisterSelector, IDisposable
    {
        private readonly IStateBroadcaster _stateBroadcaster;

        public PersisterSelector(IAppSettings appSettings, IStateBroadcaster stateBroadcaster)
        {
            _stateBroadcaster = stateBroadcaster ?? throw new ArgumentNullException(nameof(stateBroadcaster));
            AppSettings = new AppSettingsState(appSettings);
            Setup = new BroadcastState(stateBroadcaster, "Setup");
            Data = new BroadcastState(stateBroadcaster, "Data");
            DataSource = new BroadcastState(stateBroadcaster, "DataSource");
        }

        public IDirectState AppSettings { get; }

        public ISubscribableState Setup { get; }

        public ISubscribableState Data { get; }

        public ISubscribableState DataSource { get; }

        public bool IsLoading => _stateBroadcaster.IsLoading;

        public IObservable<bool> IsLoadingChange => _stateBroadcaster.IsLoadingChange;

        public IFileSystem FileSystem => System.IO.FileSystem.Default;

        public void Dispose()
        {
            AppSettings.Dispose();
            Setup.Dispose();
            Data.Dispose();
            DataSource.Dispose();
        }
    }
}

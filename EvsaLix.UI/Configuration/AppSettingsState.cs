using System;
using System.Reactive.Disposables;
using EvsaLix.Configuration;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// Settings kept in the application settings: a value is read from them when subscribed and
    /// written to them as soon as its source pushes it; a value read through a getter is written
    /// when its subscription (or the node) is disposed. Writing does not persist the settings.
    /// </summary>
    public sealed class AppSettingsState : SubscribableState, IDirectState
    {
        private readonly IAppSettings _appSettings;

        public AppSettingsState(IAppSettings appSettings)
            : this(appSettings, SettingPath.Create())
        {
        }

        private AppSettingsState(IAppSettings appSettings, SettingPath path)
            : base(path)
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
        }

        protected override SubscribableState CreateChild(SettingPath path) => new AppSettingsState(_appSettings, path);

        protected override bool TryRead<T>(SettingPath path, string key, out T value) => _appSettings.TryGetValue(path, key, out value);

        protected override void Write<T>(SettingPath path, string key, T value) => _appSettings.SetValue(path, key, value);

        protected override IDisposable Register(StateEntry entry) => Disposable.Create(entry.Refresh);
    }
}

namespace EvsaLix.Configuration
{
    /// <summary>
    /// The user's settings of the program (not of a setup): values by path and key, kept until
    /// <see cref="Persist"/> stores them for the next start.
    /// </summary>
    public interface IAppSettings
    {
        /// <summary>
        /// True when a value was set since the settings were read or last persisted.
        /// </summary>
        bool HasChanges { get; }

        bool TryGetValue<T>(SettingPath path, string key, out T value);

        void SetValue<T>(SettingPath path, string key, T value);

        void Persist();
    }
}

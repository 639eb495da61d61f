/*
 * Walks a fixed list of async and sync persistents, reading or writing each one's state through a
 * reader or writer under its own path. Each operation first awaits its hook, then handles the
 * async persistents, then the sync ones, one at a time in list order, so a failure stops the walk
 * and leaves later persistents untouched.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// Saves and loads the state of a set of persistents, each under the walker's path combined
    /// with the persistent's key (<see cref="PersistentStateKeyAttribute"/>, else its type name).
    /// </summary>
    public abstract class SettingsWalker
    {
        private readonly SettingPath _path;
        private readonly IReadOnlyList<IAsyncPersistent> _asyncPersistents;
        private readonly IReadOnlyList<IPersistent> _persistents;

        protected SettingsWalker(SettingPath path, IReadOnlyList<IAsyncPersistent> asyncPersistents, IReadOnlyList<IPersistent> persistents)
        {
            _path = path ?? throw new ArgumentNullException(nameof(path));
            // A null list is treated as empty, so the loops need no null checks.
            _asyncPersistents = asyncPersistents ?? new IAsyncPersistent[0];
            _persistents = persistents ?? new IPersistent[0];
        }

        public async Task LoadSettings(ISettingsReader settingsReader, SettingsLoadOptions options)
        {
            await BeforeLoadSettings(settingsReader, options).ConfigureAwait(false);
            foreach (var persistent in _asyncPersistents)
            {
                // Each read is awaited before the next starts, so the reader is asked for one path
                // at a time.
                await persistent.SetStateAsync(await settingsReader.ReadState(PathOf(persistent)).ConfigureAwait(false)).ConfigureAwait(false);
            }

            foreach (var persistent in _persistents)
            {
                persistent.SetState(await settingsReader.ReadState(PathOf(persistent)).ConfigureAwait(false));
            }
        }

        public async Task PersistSettings(ISettingsWriter settingsWriter, SettingsSaveOptions options)
        {
            await BeforePersistSettings(settingsWriter, options).ConfigureAwait(false);
            foreach (var persistent in _asyncPersistents)
            {
                await settingsWriter.PersistSettings(PathOf(persistent), await persistent.GetStateAsync().ConfigureAwait(false)).ConfigureAwait(false);
            }

            foreach (var persistent in _persistents)
            {
                await settingsWriter.PersistSettings(PathOf(persistent), persistent.GetState()).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs before any persistent is loaded; throwing stops the load.
        /// </summary>
        protected virtual Task BeforeLoadSettings(ISettingsReader settingsReader, SettingsLoadOptions options) => Task.CompletedTask;

        /// <summary>
        /// Runs before any persistent is saved.
        /// </summary>
        protected virtual Task BeforePersistSettings(ISettingsWriter settingsWriter, SettingsSaveOptions options) => Task.CompletedTask;

        private SettingPath PathOf(object persistent)
        {
            var type = persistent.GetType();
            // Two persistents of the same type, or with the same key, get the same path and so
            // read and write the same saved state. Example: path Settings with a persistent of
            // type Layout and no attribute gives Settings/Layout.
            return _path.Combine(type.GetCustomAttribute<PersistentStateKeyAttribute>()?.Key ?? type.Name);
        }
    }
}

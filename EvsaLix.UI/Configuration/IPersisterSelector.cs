using System;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// Where the user interface keeps its state: the application settings, the settings of the
    /// current setup, of the current data and of the current data source, and the file system.
    /// </summary>
    public interface IPersisterSelector
    {
        IDirectState AppSettings { get; }

        ISubscribableState Setup { get; }

        ISubscribableState Data { get; }

        ISubscribableState DataSource { get; }

        /// <summary>
        /// True while a state is being loaded.
        /// </summary>
        bool IsLoading { get; }

        IObservable<bool> IsLoadingChange { get; }

        IFileSystem FileSystem { get; }
    }
}

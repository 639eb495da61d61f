using System;
using System.Reactive.Linq;
using EvsaLix.Extensions;
using EvsaLix.UI.UserInput;

namespace EvsaLix.UI.Configuration
{
    /// <summary>
    /// Tracks the files a proxy loads and saves: the current file, and the recent files, kept in
    /// the application settings under the tracker's key.
    /// </summary>
    public class FileTracker : DisposableBase, IFileTracker
    {
        public FileTracker(IFileProxy fileProxy, IPersisterSelector persisterSelector, string recentFilesKey)
        {
            TrackingProxy = fileProxy ?? throw new ArgumentNullException(nameof(fileProxy));
            if (persisterSelector == null)
            {
                throw new ArgumentNullException(nameof(persisterSelector));
            }

            RecentFiles = new RecentFileList(fileProxy.FileSystem).DisposeWith(this);

            // The stored list is restored first; each change of the list is then stored.
            persisterSelector.AppSettings
                .Subscribe(recentFilesKey, RecentFiles.Changed.Skip(1), RecentFiles.Reset, new string[0])
                .DisposeWith(this);
        }

        public string CurrentFile { get; private set; }

        public RecentFileList RecentFiles { get; }

        public IFileProxy TrackingProxy { get; }

        public IFileSystem FileSystem => TrackingProxy.FileSystem;

        public bool IsLoading => TrackingProxy.IsLoading;

        public bool IsSaving => TrackingProxy.IsSaving;

        /// <summary>
        /// Loads the file through the proxy; once loaded it is the current file and the latest
        /// recent one.
        /// </summary>
        public void Load(string file, IProgressUpdater progressUpdater)
        {
            TrackingProxy.Load(file, progressUpdater);
            CurrentFile = file;
            RecentFiles.Promote(file);
        }

        /// <summary>
        /// Saves the file through the proxy; once saved it is the current file and the latest
        /// recent one.
        /// </summary>
        public void Save(string file, bool overwrite, IProgressUpdater progressUpdater)
        {
            TrackingProxy.Save(file, overwrite, progressUpdater);
            CurrentFile = file;
            RecentFiles.Promote(file);
        }
    }
}

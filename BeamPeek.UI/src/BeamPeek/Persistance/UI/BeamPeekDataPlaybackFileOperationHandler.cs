/*
 * Handles opening and saving data files for the shell. A path counts as openable only if it exists
 * on the relevant file system and its dot-free extension matches one of the application's data
 * file filters. The open dialog offers every data file filter, while the save dialog offers only
 * the primary ones. Each completed save or save-as persists the app settings on the UI scheduler.
 * The constructor wires these subscriptions, so they live as long as the handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BeamPeek.Interfaces.ResultEngine;
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using Fenreria.UI.Client;
using Fenreria.UI.Client.Configuration;

namespace BeamPeek.Persistance.UI
{
    public class BeamPeekDataPlaybackFileOperationHandler : FileOperationHandler
    {
        private readonly IApplicationInfo _applicationInfo;

        private IAppSettings _appSettings;

        public BeamPeekDataPlaybackFileOperationHandler(
            IUserInputProvider inputProvider,
            IAppSettings appSettings,
            IApplicationInfo applicationInfo)
            : base(inputProvider, appSettings)
        {
            _applicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
            // The same settings instance is also passed to the base class, but it is kept here for
            // SaveDone.
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));

            // This must run after the fields are assigned, because SaveDone dereferences
            // _appSettings.
            HookData();
        }

        /// <summary>
        /// Method wires files events to saving app settings
        /// </summary>
        private void HookData()
        {
            // Subscriptions are registered with AddDisposable so they end when the handler is
            // disposed, and the file path each event carries is ignored.
            AddDisposable(SavedAs.ObserveOnUIScheduler().Subscribe(fp => { SaveDone(); }));
            AddDisposable(Saved.ObserveOnUIScheduler().Subscribe(fp => { SaveDone(); }));
        }

        /// <summary>
        /// This method saves app settings after files are saved
        /// </summary>
        private void SaveDone()
        {
            _appSettings.Persist();
        }

        public override bool CanOpenFile(IFileProxy fileProxy, string path)
        {
            // The check uses the proxy's own file system, so existence is tested against the same
            // storage the proxy reads from.
            return CanOpenFile(fileProxy.FileSystem, path);
        }

        public override bool CanOpenFile(string path)
        {
            return CanOpenFile(System.IO.FileSystem.Default, path);
        }

        protected override IReadOnlyList<FileFilter> GetOpenFilters()
        {
            return _applicationInfo.GetAllDataFileFilters();
        }

        protected override IReadOnlyList<FileFilter> GetSaveFilters()
        {
            return _applicationInfo.GetPrimaryDataFileFilters();
        }

        protected override FileOperationHandlerPreparation PrepareForOpening(
            IFileProxy proxy,
            string path,
            IProgressUpdater progressUpdater)
        {
            // Opening proceeds with the unchanged path; neither preparation step touches the proxy
            // or the progress updater.
            return new FileOperationHandlerPreparation(false, path);
        }

        protected override FileOperationHandlerPreparation PrepareForSaving(
            IFileProxy proxy,
            string path,
            IProgressUpdater progressUpdater)
        {
            return FileOperationHandlerPreparation.Continue;
        }

        private bool CanOpenFile(IFileSystem fileSystem, string path)
        {
            if (!fileSystem.File.Exists(path))
            {
                return false;
            }

            // Every dot is stripped from the extension, so "C:\runs\beam01.abc" yields "abc"
            // before it is matched against the filters.
            var extension = fileSystem.Path.GetExtension(path).Replace(".", string.Empty);
            extension = extension.Replace(".", string.Empty);
            return _applicationInfo.GetAllDataFileFilters().Any(f => f.Matches(extension));
        }

        private IDataPersistenceManager GetPersistenceManager(IFileProxy proxy)
        {
            // A tracking proxy is unwrapped first; either `as` cast yields null when the object is
            // not an IDataPersistenceManager.
            if (proxy is IFileTracker tracker)
            {
                return tracker.TrackingProxy as IDataPersistenceManager;
            }

            return proxy as IDataPersistenceManager;
        }
    }
}

/*
 * Base tracker for setup files that adds loading and change detection to a file tracker keyed to
 * the recent setup files list. At startup LoadLastOrDefault takes the next recent file, or the
 * default path a subclass supplies when there is none. It loads that file inside a loading context
 * from the state broadcaster and falls back once to the default if a recent file throws. Unsaved
 * changes are found by comparing the persistence manager's setup with the current file, and
 * subclasses decide whether saving is automatic.
 */
using System;
using Fenreria.Interfaces;
using EvsaLix.Diagnostics;
using Fenreria.UI.Client.Controllers;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.Configuration;
using EvsaLix.UI;
using System.IO;

namespace Fenreria.UI.Client.Configuration
{
    public abstract class SetupTracker : FileTracker, ISetupTracker
    {
        private const string RECENT_FILES_SETTINGS_KEY = "RecentSetupFiles";        
        private readonly IAppLogger _appLogger;
        private readonly IStateBroadcaster _stateBroadcaster;

        protected SetupTracker(ISetupPersistenceManager setupManager,
                                                       IPersisterSelector persisterSelector,
                                                       IUserInputProvider userInputProvider,
                                                       IAppLogger appLogger,
                                                       IStateBroadcaster stateBroadcaster) :
                                                       base(setupManager, persisterSelector, RECENT_FILES_SETTINGS_KEY) 
        {
            if (persisterSelector == null)
            {
                throw new ArgumentNullException(nameof(persisterSelector));
            }
            InputProvider = userInputProvider ?? throw new ArgumentNullException(nameof(userInputProvider));
            PersistenceManager = setupManager ?? throw new ArgumentNullException(nameof(setupManager));

            _appLogger = appLogger ?? throw new ArgumentNullException(nameof(appLogger));
            _stateBroadcaster = stateBroadcaster;
        }

        protected IUserInputProvider InputProvider { get; }

        public IStateBroadcaster StateBroadcaster => PersistenceManager.StateBroadcaster;

        public IDataSourceController DataSourceController => PersistenceManager.DataSourceController;

        protected ISetupPersistenceManager PersistenceManager { get; }

        /// <summary>
        /// Computed anew on each read by asking the persistence manager whether the loaded setup
        /// differs from CurrentFile.
        /// </summary>
        public bool HasChanges => PersistenceManager.SetupDiffersFrom(CurrentFile);

        public abstract bool AutoSave { get; }

        protected abstract string GetDefaultPath();

        public void LoadLastOrDefault(IProgressUpdater progressUpdater)
        {
            // prepare application for loading
            using (_stateBroadcaster.NewLoadingContext())
            {
                // A null, empty or whitespace result means no recent entry is usable, so the
                // default path is tried instead.
                var path = RecentFiles.GetNextAvailableFile();
                var useDefault = false;
                if(string.IsNullOrWhiteSpace(path))
                {
                    useDefault = true;
                    path = this.GetDefaultPath();
                }

                // A blank path or a missing file, including a missing default, skips loading
                // entirely; the progress message is still set below.
                if (!string.IsNullOrWhiteSpace(path) && FileSystem.File.Exists(path))
                {
                    try
                    {
                        PersistenceManager.Load(path, progressUpdater);
                    }
                    catch (Exception e)
                    {
                        // A failing default setup is not retried; the error is logged.
                        if (!useDefault)
                        {
                            //remove this file from the RecentFiles and load the default setup
                            RecentFiles.Remove(path);
                            // The failing recent file was already removed from the list, so the
                            // next startup will not try it again before the default.
                            useDefault = true;
                            path = GetDefaultPath();
                            _appLogger.Error(e.Message, e);

                            // The user is told only when the default loads; if it also throws, the
                            // second error is logged and no message is shown.
                            try
                            {
                                PersistenceManager.Load(path, progressUpdater);
                                var message = InputProvider.MainDialogHost.MessageBox;
                                string messText = SPResource.ErrorWhileLoadingSetupMessage + Environment.NewLine + SPResource.DefaultSetupLoadedMessage;
                                message.Show(messText, string.Empty, MessageBoxChoices.ClosePick, MessageBoxIcon.Warning);
                            }
                            catch (Exception ex)
                            {
                                _appLogger.Error(ex.Message, ex);
                            }
                        }
                        else
                        {
                            _appLogger.Error(e.Message, e);
                        }
                    }
                    // Only a recent file that loaded without falling back is promoted. The default
                    // path is never added to the list here, and a path that failed and was removed
                    // is not added back.
                    if (!useDefault)
                    {
                        RecentFiles.Promote(path);
                    }
                }

                // Set inside the loading context after any load attempt, whether or not a file was
                // loaded.
                progressUpdater.ProgressMessage = SPResource.ScanningForDatasources;

            }
        }

        /// <summary>
        /// Forwards straight to the persistence manager; the tracker keeps no data source state of
        /// its own.
        /// </summary>
        public void SaveDataSourceState()
        {
            PersistenceManager.SaveDataSourceState();
        }
    }
}

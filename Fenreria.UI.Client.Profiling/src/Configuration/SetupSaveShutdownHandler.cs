using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvsaLix.Configuration;
using EvsaLix.UI;
using EvsaLix.UI.UserInput;

namespace Fenreria.UI.Client.Configuration
{
    /// <summary>
    /// Handles prompt when shutting down.
    /// </summary>
    public class SetupSaveShutdownHandler : IShutdownHandler
    {
        private readonly IAppSettings _appSettings;
        private readonly IDialogHost _dialogHost;
        private readonly ISetupPersistenceManager _setupPersistenceManager;
        private readonly SetupOptions _setupOptions;
        private readonly ISetupTracker _setupTracker;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetupSaveShutdownHandler" /> class.
        /// </summary>
        /// <param name="setupOptions">The setup options. Cannot be null.</param>
        /// <param name="setupTracker">The setup tracker. Cannot be null.</param>
        /// <param name="setupPersistenceManager">The setup persistence manager.</param>
        /// <param name="appSettings">The application settings. Cannot be null.</param>
        /// <param name="dialogHost">The dialog host. Cannot be null.</param>
        /// <exception cref="ArgumentNullException">
        /// setupOptions
        /// or
        /// setupTracker
        /// or
        /// setupPersistenceManager
        /// or
        /// appSettings
        /// or
        /// dialogHost
        /// </exception>
        public SetupSaveShutdownHandler(SetupOptions setupOptions, 
                                                             ISetupTracker setupTracker,
                                                             ISetupPersistenceManager setupPersistenceManager,
                                                             IAppSettings appSettings,
                                                             IDialogHost dialogHost)
        {
            _setupOptions = setupOptions ?? throw new ArgumentNullException(nameof(setupOptions));
            _setupTracker = setupTracker ?? throw new ArgumentNullException(nameof(setupTracker));
            _setupPersistenceManager = setupPersistenceManager ?? throw new ArgumentNullException(nameof(setupPersistenceManager));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _dialogHost = dialogHost ?? throw new ArgumentNullException(nameof(dialogHost));
        }

        /// <summary>
        /// Performs the necessary actions before any shutdown occurs. Optionally cancels the shutdown and notification processing.
        /// </summary>
        /// <param name="request">The request with relevant shutdown information.</param>
        /// <returns>Task with boolean indicating shutdown should be canceled.</returns>
        public async Task<bool> ShouldCancelShutdown(ShutdownNotification request)
        {
            // Automated runs and Windows sign-out skip every prompt and never cancel; application
            // settings are not persisted on this path either.
            if (request.Arguments.IsAutomated || request.Cause == ShutdownCause.WindowsSignout)
            {
                return false;
            }

            bool hasSetupChanges = _setupTracker.HasChanges;
            var hasSettingsChanges = _appSettings.HasChanges;

            // Settings are persisted before the setup check, so they are stored even when the user
            // later cancels the shutdown.
            if (hasSettingsChanges)
            {
                // store current application settings
                await Task.Run(() => _appSettings.Persist());
            }

            // With no setup changes there is nothing to prompt for, so shutdown proceeds.
            if (!hasSetupChanges)
            {
                return false;
            }
                   
            bool save = false;
            bool cancel = false;
            // Auto-save skips the dialog, so cancel stays false and the setup is always saved.
            if (_setupTracker.AutoSave)
            {
                save = true;
            }
            else
            {
                // The action callbacks only set the flags; the second callback runs after the
                // lightbox closes, so cancel is read only once the user has chosen.
                await _dialogHost.LightboxLauncher.LaunchActionLightbox(lb =>
                {
                    lb.SetContent(SPResource.SaveSetupPromptMessage);
                    lb.AddAction(SPResource.Save, a => save = true);
                    lb.AddAction(SPResource.Close, a => save = false);
                    // Cancel is also the close button, so closing the lightbox any other way
                    // counts as cancel when IsDismissed reports it.
                    lb.AddAction(SPResource.Cancel, a => { }, addAsCloseButton: true);
                    return Task.CompletedTask;
                }, lb =>
                {
                    cancel = lb.IsDismissed;
                    return Task.CompletedTask;
                }, UserInputPriority.High).ConfigureAwait(false);
            }

            if (cancel)
            {
                return true;
            }

            // Choosing Close discards the changes and lets shutdown continue.
            if (!save)
            {
                return false;
            }

            var setupFileRequest = new FileRequest(_setupOptions.DefaultSetupPath);
            await SetupCommands.SaveSetup.InvokeExecuteAsync(setupFileRequest);
            // Waiting on the last Completed value makes sure IsSuccessful is final before it is
            // read; LastOrDefault also returns if the sequence ends with no value.
            await setupFileRequest.Completed.LastOrDefaultAsync();

            // A failed save cancels shutdown only when the user chose Save; with auto-save a
            // failure does not block the exit.
            return !setupFileRequest.IsSuccessful && !_setupTracker.AutoSave;
        }

        /// <summary>
        /// Handles the shutdown.
        /// </summary>
        /// <param name="notification">The notification.</param>
        public async Task HandleShutdown(ShutdownNotification notification)
        {
            // Nothing is saved or disconnected when no data source is connected.
            if (_setupPersistenceManager.DataSourceController.CurrentDataSource != null)
            {
                await System.Threading.Tasks.Task.Run(()=> _setupPersistenceManager.SaveDataSourceState());
                // The state is saved before disconnecting, because connecting to null drops the
                // current data source.
                await System.Threading.Tasks.Task.Run(() => _setupPersistenceManager.DataSourceController.ConnectToDataSource(null));
            }   
        }
    }
}

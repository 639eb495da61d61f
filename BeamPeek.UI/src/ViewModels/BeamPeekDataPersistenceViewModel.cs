/*
 * Wraps the base persistence workflow with checks against the run's save/load state before a file
 * is opened or saved. Opening first offers to save or discard unsaved run data, then refuses to
 * load when loading is unavailable, and both save paths refuse when there is nothing to save. On
 * each refusal or cancellation the user sees a message, and the method returns a null exception
 * instead of calling the base operation. The error and success handlers turn outcomes into a
 * warning box or a snackbar message.
 */
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.UI.Properties;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using Fenreria.UI.Client.ViewModels;
using System;
using System.Threading.Tasks;
using System.Reactive.Linq;
using BeamPeek.Interfaces.ResultEngine;

namespace BeamPeek.UI.ViewModels
{
    public class BeamPeekDataPersistenceViewModel : PersistenceViewModel
    {
        private readonly IBeamPeekSaveLoad _bpSaveLoad;
        private readonly IBeamPeekRunManager _runManager;

        public BeamPeekDataPersistenceViewModel(
            IBeamPeekSaveLoad bpsaveLoad,
            IFileTracker fileTracker,
            IFileOperationHandler fileOperationHandler,
            IStateBroadcaster stateBroadcaster,
            IBeamPeekRunManager runManager)
            : base(fileTracker, fileOperationHandler, stateBroadcaster)
        {
            // Both dependencies are required, so a null argument fails at construction rather than
            // at first use.
            this._bpSaveLoad = bpsaveLoad ?? throw new ArgumentNullException("bpsaveLoad");
            this._runManager = runManager ?? throw new ArgumentNullException("_runManager");
        }

        protected override async Task<Exception> Open(FileRequest fileRequest)
        {

            var save = false;
            var cancel = false;
            // The prompt appears only when there is unsaved data that can also be saved; otherwise
            // opening goes straight to the load check.
            if(_bpSaveLoad.HasUnsavedData && _bpSaveLoad.SaveAvailability)
            {
                // The first callback fills the lightbox, and each action only records the choice
                // in the local flags save and cancel, which are read after the await.
                await UserInputProvider.MainDialogHost.LightboxLauncher.LaunchActionLightbox(
                lightbox =>
                {
                    lightbox.SetContent(Resources.UnsavedRunDataBody);
                    lightbox.Caption = Resources.UnsavedRunData;
                    lightbox.AddAction(Resources.SaveRunMsg, _ => save = true);
                    lightbox.AddAction(Resources.Discard, _ => save = false);
                    lightbox.AddAction(SPResource.Cancel, _ => cancel = true, dismissAction: true);
                    return Task.CompletedTask;
                },
                lightbox =>
                {
                    // Closing the lightbox without picking an action counts as Cancel.
                    if (lightbox.IsDismissed)
                    {
                        cancel = true;
                    }
                    return Task.CompletedTask;
                }, EvsaLix.UI.UserInput.UserInputPriority.Normal).ConfigureAwait(false);

                // Cancel stops the open entirely; Save runs the Save As command and then goes on
                // to the load; Discard drops the unsaved data and goes on.
                if (cancel)
                {
                    return await Task.FromResult<Exception>(null);
                }
                else if (save)
                {
                    await SaveAsCommand.Execute();
                }
                else
                {
                    _bpSaveLoad.DiscardUnsavedData();
                }

            }

            // This check comes after the prompt, so saving or discarding does not help while
            // loading is unavailable; the user is told and the open is skipped.
            if (_bpSaveLoad.LoadAvailability)
            {
                return await base.Open(fileRequest);
            }
            else
            {
                await UserInputProvider.MainDialogHost.MessageBox
                        .ShowAsync(Resources.UnableToLoadDuringRun, Resources.LoadUnavailable)
                        .ConfigureAwait(false);

                return await Task.FromResult<Exception>(null);
            }

        }

        protected override async Task<Exception> Save(FileRequest fileRequest)
        {
            if (!_bpSaveLoad.SaveAvailability)
            {
                await UserInputProvider.MainDialogHost.MessageBox
                        .ShowAsync(Resources.NoRunDataToSave, Resources.SaveUnavailable)
                        .ConfigureAwait(false);
                return await Task.FromResult<Exception>(null);
            }

            // Once saving is available, both this method and SaveAs hand over to the base SaveAs.
            return await base.SaveAs(fileRequest);
        }

        protected override async Task<Exception> SaveAs(FileRequest fileRequest)
        {
            if (!_bpSaveLoad.SaveAvailability)
            {
                await UserInputProvider.MainDialogHost.MessageBox
                        .ShowAsync(Resources.NoRunDataToSave, Resources.SaveUnavailable)
                        .ConfigureAwait(false);
                return await Task.FromResult<Exception>(null);
            }
            return await base.SaveAs(fileRequest); ;
        }

        protected override void HandleOpenError(Exception ex)
        {
            // A missing file gets the short message alone; any other exception gets the generic
            // message, a blank line and the exception's own message.
            var msg = ex is System.IO.FileNotFoundException ? SPResource.FileNotFound : SPResource.DataOpenErrorMessage + "\n\n" + ex.Message;
            UserInputProvider.MainDialogHost.MessageBox
                .Show(msg, string.Empty, MessageBoxChoices.OK, MessageBoxIcon.Warning);
        }

        protected override void HandleSaveError(Exception ex)
        {
            UserInputProvider.MainDialogHost.MessageBox
                .Show(SPResource.DataSaveErrorMessage, string.Empty, MessageBoxChoices.OK, MessageBoxIcon.Warning);
        }

        protected override void HandleSucessfulOpen()
        {
            UserInputProvider.MainDialogHost.Snackbar.ShowSnackbarMessage(SnackbarMessage.Create(Resources.LoadedSuccessToCaustic));
        }

        protected override void HandleSucessfulSave()
        {
            UserInputProvider.MainDialogHost.Snackbar.ShowSnackbarMessage(SnackbarMessage.Create(Resources.SaveSuccessToDisk));
        }
    }
}

/*
 * Routes profiling-data file loads and saves through the shared persistence base, using the
 * Profiling file tracker and operation handler. Each outcome becomes user feedback: a message box
 * on failure and a snackbar on success. Open intercepts load requests that carry a path and ask
 * for a prompt. It lets the user choose between playback and frame-buffer opening in a lightbox
 * whose actions re-issue the request as commands. OpenFromStartAsync skips that prompt.
 */
using System;
using System.Threading.Tasks;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;

namespace Fenreria.UI.Client.ViewModels
{
    public class DataPersistenceViewModel : PersistenceViewModel
    {
        public DataPersistenceViewModel(IPersistenceFactory persistenceFactory, IStateBroadcaster stateBroadcaster)
            : base(persistenceFactory.GetFileTracker(PersistenceType.Profiling), persistenceFactory.GetFileOperationHandler(PersistenceType.Profiling), stateBroadcaster)
        {
        }

        /// <summary>
        /// Concatenation binds tighter than the conditional operator. A missing file therefore
        /// shows only the not-found text, while any other error shows the generic message, a blank
        /// line, then the exception's own message.
        /// </summary>
        protected override void HandleOpenError(Exception ex)
        {
            UserInputProvider.MainDialogHost.MessageBox.Show(ex is System.IO.FileNotFoundException ? EvsaLix.UI.SPResource.FileNotFound : EvsaLix.UI.SPResource.DataOpenErrorMessage + "\n\n" + ex.Message);
        }

        protected override void HandleSaveError(Exception ex)
        {
            UserInputProvider.MainDialogHost.MessageBox.Show(EvsaLix.UI.SPResource.DataSaveErrorMessage);
        }

        protected override void HandleSucessfulOpen()
        {
            UserInputProvider.MainDialogHost.Snackbar.ShowSnackbarMessage(SnackbarMessage.Create(EvsaLix.UI.SPResource.DataLoadedMessage));
        }

        protected override void HandleSucessfulSave()
        {
            UserInputProvider.MainDialogHost.Snackbar.ShowSnackbarMessage(SnackbarMessage.Create(EvsaLix.UI.SPResource.DataSavedMessage));
        }

        protected override async Task<Exception> Open(FileRequest fileRequest)
        {
            var loadRequest = fileRequest as FileLoadRequest;

            // If the prompt option is set with a given filePath, show a lightbox prompt to determine how the user wants
            // to open the file.
            if (loadRequest != null && loadRequest.FilePath != null && loadRequest.Prompt)
            {
                // The lightbox runs on a detached task that is not awaited, so Open returns null
                // at once without loading anything; the file is loaded later by whichever command
                // the user picks.
                Task.Run(async () =>
                {
                    await UserInputProvider.MainDialogHost.LightboxLauncher.LaunchActionLightbox(
                        lb =>
                        {
                            lb.SetContent(EvsaLix.UI.SPResource.HowWouldYouLikeToOpenTheFile);
                            lb.AddAction(EvsaLix.UI.SPResource.Playback,
                                d => DataCommands.PlayBackFile.InvokeExecute(new FileLoadRequest(fileRequest.FilePath, true)), true);
                            lb.AddAction(EvsaLix.UI.SPResource.FrameBuffer,
                                d => DataCommands.OpenData.InvokeExecute(new FileLoadRequest(fileRequest.FilePath)), false);

                            return Task.CompletedTask;
                        });
                }).Forget();

                return null;
            }

            return await base.Open(fileRequest);
        }

        /// <summary>
        /// Calls the base open directly, so no prompt is shown even when the request asks for one.
        /// </summary>
        public async Task<Exception> OpenFromStartAsync(FileRequest fileRequest)
        {
            return await base.Open(fileRequest);
        }
    }
}

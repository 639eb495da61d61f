/*
 * Opens and saves profiling data for playback, using the Playback file tracker and operation
 * handler from the persistence factory, and reports each outcome to the user. Failures show a
 * message box and successes a snackbar, while opening itself is left to the base class unchanged.
 */
using System;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;

namespace Fenreria.UI.Client.ViewModels
{
    public class DataPlaybackViewModel : PersistenceViewModel
    {
        public DataPlaybackViewModel(IPersistenceFactory persistenceFactory, IStateBroadcaster stateBroadcaster)
            : base(persistenceFactory.GetFileTracker(PersistenceType.Playback), persistenceFactory.GetFileOperationHandler(PersistenceType.Playback), stateBroadcaster)
        {
        }

        protected override void HandleOpenError(Exception ex)
        {
            // Only a missing file gets its own text; every other failure shows the generic
            // open-error message without the exception's details.
            if (ex is System.IO.FileNotFoundException)
            {
                UserInputProvider.MainDialogHost.MessageBox.Show(EvsaLix.UI.SPResource.FileNotFound);
            }
            else
            {
                UserInputProvider.MainDialogHost.MessageBox.Show(EvsaLix.UI.SPResource.DataOpenErrorMessage);
            }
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
    }
}

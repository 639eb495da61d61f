/*
 * Binds the shared persistence view model to the setup file type and turns its outcomes into user
 * feedback. A failed open or save shows a warning message box with a fixed resource text, and a
 * successful one shows a snackbar message.
 */
using System;
using System.Resources;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;

namespace Fenreria.UI.Client.ViewModels
{
    public class SetupPersistenceViewModel : PersistenceViewModel
    {
        /// <summary>
        /// The tracker and the operation handler both come from the factory for
        /// PersistenceType.Setup, so the base class's operations work on setup files.
        /// </summary>
        public SetupPersistenceViewModel(IPersistenceFactory persistenceFactory, IStateBroadcaster stateBroadcaster)
            : base(persistenceFactory.GetFileTracker(PersistenceType.Setup),
                  persistenceFactory.GetFileOperationHandler(PersistenceType.Setup), stateBroadcaster)
        { }

        /// <summary>
        /// The box has an empty title and offers only an OK choice.
        /// </summary>
        protected override void HandleOpenError(Exception ex)
        {
            UserInputProvider.MainDialogHost.MessageBox
                .Show(SPResource.ErrorWhileLoadingSetupMessage, string.Empty,
                    MessageBoxChoices.OK, MessageBoxIcon.Warning);
        }

        protected override void HandleSaveError(Exception ex)
        {
            UserInputProvider.MainDialogHost.MessageBox
                .Show(SPResource.ErrorWhileSavingSetupMessage, string.Empty,
                    MessageBoxChoices.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Success feedback uses a snackbar rather than a dialog, so nothing waits for the user.
        /// </summary>
        protected override void HandleSucessfulOpen()
        {
            UserInputProvider.MainDialogHost.Snackbar
                .ShowSnackbarMessage(SnackbarMessage.Create(SPResource.SetupLoadedSuccessfullyMessage));
        }

        protected override void HandleSucessfulSave()
        {
            UserInputProvider.MainDialogHost.Snackbar
                .ShowSnackbarMessage(SnackbarMessage.Create(SPResource.SetupSaveSuccessfullyMessage));
        }
    }
}

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// The dialogs a window shows.
    /// </summary>
    public interface IDialogHost
    {
        IMessageBox MessageBox { get; }

        ISnackbar Snackbar { get; }

        IAlertBar AlertBar { get; }

        ILightboxLauncher LightboxLauncher { get; }

        /// <summary>
        /// A progress display of this host, hidden until shown.
        /// </summary>
        IProgressUpdater NewProgressUpdater();
    }
}

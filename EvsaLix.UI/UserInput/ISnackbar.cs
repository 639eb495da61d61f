namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// Shows short messages that go away by themselves.
    /// </summary>
    public interface ISnackbar
    {
        void ShowSnackbarMessage(SnackbarMessage message);
    }
}

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// A short message for the snackbar.
    /// </summary>
    public sealed class SnackbarMessage
    {
        private SnackbarMessage(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public static SnackbarMessage Create(string text) => new SnackbarMessage(text);
    }
}

namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// The icon a message box shows.
    /// </summary>
    public enum MessageBoxIcon
    {
        None,
        Warning,
        Error
    }
}

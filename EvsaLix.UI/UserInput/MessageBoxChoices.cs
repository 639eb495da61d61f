namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// The buttons a message box offers.
    /// </summary>
    public enum MessageBoxChoices
    {
        OK,
        ClosePick
    }
}

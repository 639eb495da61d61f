namespace EvsaLix.UI.UserInput
{
    /// <summary>
    /// How urgently a lightbox or alert asks for the user's attention, lowest first: a waiting
    /// lightbox of a higher priority is shown before those of a lower one, and alerts are listed
    /// highest first.
    /// </summary>
    public enum UserInputPriority
    {
        Business,
        Normal,
        Medium,
        High,
        Critical,
        System
    }
}

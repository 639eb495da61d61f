namespace EvsaLix.UI.Ribbon
{
    /// <summary>
    /// The side of the status bar a status item sits on.
    /// </summary>
    public enum RibbonStatusSide
    {
        Left,
        Right
    }
}

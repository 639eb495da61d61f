namespace EvsaLix.UI.Icons
{
    /// <summary>
    /// The icons of actions; each style name is the key followed by "IconStyle".
    /// </summary>
    public static class ActionIcons
    {
        public static readonly IconDescriptor Elevate = new(
            nameof(Elevate),
            "ElevateIconStyle");
    }
}

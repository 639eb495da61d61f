namespace EvsaLix.UI.Icons
{
    /// <summary>
    /// The icons of content commands; each style name is the key followed by "IconStyle".
    /// </summary>
    public static class ContentIcons
    {
        public static readonly IconDescriptor Save = new(
            nameof(Save),
            "SaveIconStyle");
    }
}

namespace EvsaLix.UI.Themes
{
    /// <summary>
    /// Whether a theme draws dark content on a light background or light content on a dark one.
    /// </summary>
    public enum PaperStyle
    {
        Light,
        Dark
    }
}

namespace EvsaLix.UI.Themes
{
    /// <summary>
    /// A theme of the application.
    /// </summary>
    public sealed class Theme
    {
        public Theme(ThemeIdentifier identifier)
        {
            Identifier = identifier;
        }

        public ThemeIdentifier Identifier { get; }
    }
}

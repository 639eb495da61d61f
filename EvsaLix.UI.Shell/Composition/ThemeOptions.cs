using EvsaLix.UI.Themes;

namespace EvsaLix.UI.Shell.Composition
{
    /// <summary>
    /// The theme the shell starts with until the user chooses another.
    /// </summary>
    public class ThemeOptions
    {
        public ThemeIdentifier DefaultThemeIdentifier { get; set; } = new ThemeIdentifier(PaperStyle.Light);
    }
}

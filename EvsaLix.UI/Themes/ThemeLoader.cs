using System;

namespace EvsaLix.UI.Themes
{
    /// <summary>
    /// The application's theme; the light theme until another is loaded.
    /// </summary>
    public static class ThemeLoader
    {
        /// <summary>
        /// Raised after the active theme has changed.
        /// </summary>
        public static event EventHandler ThemeChanged;

        public static Theme ActiveTheme { get; } = new Theme(new ThemeIdentifier(PaperStyle.Light));
    }
}

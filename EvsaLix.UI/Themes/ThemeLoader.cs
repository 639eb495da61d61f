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

        public static Theme ActiveTheme { get; private set; } = new Theme(new ThemeIdentifier(PaperStyle.Light));

        /// <summary>
        /// Makes the theme the active one (the shell applies it to its windows).
        /// </summary>
        public static void Activate(Theme theme)
        {
            ActiveTheme = theme ?? throw new ArgumentNullException(nameof(theme));
            ThemeChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}

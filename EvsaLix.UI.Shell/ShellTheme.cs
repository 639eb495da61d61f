/*
 * Reads and writes the chosen paper style as a string under the Shell, Theme setting, and applies
 * a theme by replacing three shell brushes in the application resources and activating it through
 * ThemeLoader.
 */
using System;
using System.Windows;
using System.Windows.Media;
using EvsaLix.Configuration;
using EvsaLix.UI.Themes;

namespace EvsaLix.UI.Shell
{
    /// <summary>
    /// Applies a theme to the shell (the brushes its windows draw with, and
    /// <see cref="ThemeLoader.ActiveTheme"/>), and keeps the user's choice in the app settings.
    /// </summary>
    internal static class ShellTheme
    {
        public const string BackgroundBrushKey = "ShellBackgroundBrush";
        public const string ForegroundBrushKey = "ShellForegroundBrush";
        public const string PanelBrushKey = "ShellPanelBrush";
        private const string PaperStyleKey = "PaperStyle";
        private static readonly SettingPath SettingPath = SettingPath.Create("Shell", "Theme");

        /// <summary>
        /// The theme the user chose before, or the default.
        /// </summary>
        public static ThemeIdentifier Restore(IAppSettings appSettings, ThemeIdentifier defaultTheme)
        {
            // Both the lookup and the parse must succeed; Enum.TryParse is case-sensitive here, so
            // "Dark" restores Dark while "dark" or a missing entry falls back to the given
            // default, or to Light when that is null.
            if (appSettings != null && appSettings.TryGetValue(SettingPath, PaperStyleKey, out string paperStyle)
                && Enum.TryParse(paperStyle, out PaperStyle style))
            {
                return new ThemeIdentifier(style);
            }

            return defaultTheme ?? new ThemeIdentifier(PaperStyle.Light);
        }

        public static void Store(IAppSettings appSettings, ThemeIdentifier theme)
        {
            // With null settings nothing is stored.
            appSettings?.SetValue(SettingPath, PaperStyleKey, theme.PaperStyle.ToString());
        }

        public static void Apply(System.Windows.Application application, ThemeIdentifier theme)
        {
            // Only Dark selects the dark colours; any other paper style gets the light set.
            var dark = theme.PaperStyle == PaperStyle.Dark;
            var colors = dark ? ThemeColors.Dark : ThemeColors.Light;
            // Replacing the entries lets elements that reference these keys dynamically, such as
            // SplashWindow, pick up the new brushes.
            application.Resources[BackgroundBrushKey] = Frozen(colors.BackgroundColor);
            application.Resources[ForegroundBrushKey] = Frozen(colors.TextColor);
            application.Resources[PanelBrushKey] = Frozen(dark ? Color.FromRgb(0x3C, 0x3C, 0x3C) : Color.FromRgb(0xF0, 0xF0, 0xF0));
            ThemeLoader.Activate(new Theme(theme));
        }

        /// <summary>
        /// A frozen brush is read-only and can be used from any thread.
        /// </summary>
        private static Brush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}

/*
 * Holds two fixed sets of chart colours, one for light themes and one for dark themes. The
 * constructor is private, so the two static fields are the only instances and callers pick one
 * rather than building their own.
 */
using System.Windows.Media;

namespace EvsaLix.UI.Themes
{
    /// <summary>
    /// The colours charts are drawn with under a light or a dark theme.
    /// </summary>
    public sealed class ThemeColors
    {
        public static readonly ThemeColors Light = new ThemeColors(
            Color.FromRgb(0xE0, 0xE0, 0xE0),
            Color.FromRgb(0x21, 0x21, 0x21),
            Colors.White);

        public static readonly ThemeColors Dark = new ThemeColors(
            Color.FromRgb(0x61, 0x61, 0x61),
            Color.FromRgb(0xF5, 0xF5, 0xF5),
            Color.FromRgb(0x30, 0x30, 0x30));

        /// <summary>
        /// Both static fields pass their colours in the order grid, text, background.
        /// </summary>
        private ThemeColors(Color gridColor, Color textColor, Color backgroundColor)
        {
            GridColor = gridColor;
            TextColor = textColor;
            BackgroundColor = backgroundColor;
        }

        public Color GridColor { get; }

        public Color TextColor { get; }

        public Color BackgroundColor { get; }
    }
}

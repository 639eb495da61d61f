/*
 * Identifies a theme by its paper style alone, which is set at construction and never changed.
 */
namespace EvsaLix.UI.Themes
{
    /// <summary>
    /// Identifies a theme.
    /// </summary>
    public sealed class ThemeIdentifier
    {
        public ThemeIdentifier(PaperStyle paperStyle)
        {
            PaperStyle = paperStyle;
        }

        public PaperStyle PaperStyle { get; }
    }
}

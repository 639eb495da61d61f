namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// Which cursor lines a display shows and lets the user drag: none, both, only the horizontal
    /// line (moved vertically) or only the vertical line (moved horizontally).
    /// </summary>
    public enum CursorMode
    {
        None,
        All,
        VerticalOnly,
        HorizontalOnly,
    }
}

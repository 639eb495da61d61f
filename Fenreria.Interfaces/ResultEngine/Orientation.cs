namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Which lines a line collection hands out. Y_VERTICAL (the default): one line per row, lines
    /// stacked down the frame. X_HORIZONTAL: one line per column, lines side by side across it.
    /// On a collection limited by scan lines, Vertical gives the scan line along the beam's X
    /// axis and Horizontal the one along its Y axis.
    /// </summary>
    public enum Orientation
    {
        Y_VERTICAL,
        X_HORIZONTAL,
        Vertical,
        Horizontal,
    }
}

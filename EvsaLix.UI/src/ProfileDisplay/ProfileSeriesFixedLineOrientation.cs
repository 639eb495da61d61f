/*
 * Orientation of a fixed profile line: vertical or horizontal.
 */
namespace EvsaLix.UI.ProfileDisplay
{
    public enum ProfileSeriesFixedLineOrientation
    {
        Vertical,
        Horizontal,
    }
}

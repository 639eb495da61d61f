/*
 * For area formats, LineCollection clips Ellipse as an ellipse and every other value as a
 * rectangle.
 */
namespace Fenreria.Shared
{
    public enum LimitingShape
    {
        Rectangle,
        Ellipse,
        Rotated,
        Custom_55,
    }
}

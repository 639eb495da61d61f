namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// The outline of an aperture.
    /// </summary>
    public enum ApertureShape
    {
        Ellipse,
        Circle,
        Rectangle,
        Square,
    }
}

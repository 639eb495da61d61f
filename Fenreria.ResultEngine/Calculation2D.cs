namespace Fenreria.ResultEngine
{
    /// <summary>
    /// A calculation that reads the frame's pixels through its lines.
    /// </summary>
    public abstract class Calculation2D : Calculation
    {
    }
}

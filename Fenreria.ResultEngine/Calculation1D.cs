namespace Fenreria.ResultEngine
{
    /// <summary>
    /// A calculation on profile or cursor data rather than on the frame's pixels.
    /// </summary>
    public abstract class Calculation1D : Calculation
    {
    }
}

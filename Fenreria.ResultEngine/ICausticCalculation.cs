namespace Fenreria.ResultEngine
{
    /// <summary>
    /// A calculation over a whole caustic run rather than one frame.
    /// </summary>
    public interface ICausticCalculation : ICalculation
    {
    }
}

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// The lock a result processor holds while it computes, so that a frame, a recalculation
    /// and a caustic update never run at once.
    /// </summary>
    public class CalculationLocker
    {
    }
}

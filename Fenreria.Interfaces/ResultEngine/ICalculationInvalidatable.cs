namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Something whose results are computed anew.
    /// </summary>
    public interface ICalculationInvalidatable
    {
        /// <summary>
        /// Drops the frame and the results held; the next frame is computed from scratch.
        /// </summary>
        void Reset();
    }
}

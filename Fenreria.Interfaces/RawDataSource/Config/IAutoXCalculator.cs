namespace Fenreria.Interfaces.RawDataSource.Config
{
    /// <summary>
    /// One auto-exposure step: from a frame's peak (full scale about int.MaxValue) it sets the
    /// camera's exposure; OK means the peak needs no change.
    /// </summary>
    public interface IAutoXCalculator
    {
        void Calculate(int maxValue, out ProcessingStatus status);
    }
}

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Computes the results of one partition from each frame it receives.
    /// </summary>
    public interface IResultProcessor
    {
        void ReceiveFrame(IFrame frame);
    }
}

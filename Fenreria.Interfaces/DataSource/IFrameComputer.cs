namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Computes on each frame the data source delivers: it is handed the frame, then asked to
    /// compute, in the order of its priority among the other computers.
    /// </summary>
    public interface IFrameComputer : IReceiveFrames
    {
        FrameComputingPriority ComputingPriority { get; }

        void ComputeFrame();
    }
}

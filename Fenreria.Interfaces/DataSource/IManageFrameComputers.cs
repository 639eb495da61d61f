namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Hands each frame to the registered frame computers by priority.
    /// </summary>
    public interface IManageFrameComputers
    {
        void AddFrameComputer(IFrameComputer frameComputer);

        void RemoveFrameComputer(IFrameComputer frameComputer);

        /// <summary>
        /// Stops the frames flowing from the data source.
        /// </summary>
        void StopFrames();

        /// <summary>
        /// Hands the frame (for example one from the buffer) to every computer again.
        /// </summary>
        void ComputeFrame(IFrame frame);
    }

    /// <summary>
    /// Hands each frame first to the computers added as immediate (such as a display), whatever
    /// their priority, then to the others.
    /// </summary>
    public interface IManageFrameComputersImmediate
    {
        void AddFrameComputerImmediate(IFrameComputer frameComputer);

        void RemoveFrameComputerImmediate(IFrameComputer frameComputer);
    }
}

using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Tells <see cref="IResultProcessingChange"/> listeners when the result processors start and
    /// finish computing a frame.
    /// </summary>
    public interface IMonitorProcesses : ISupportServerChange
    {
    }

    /// <summary>
    /// Told when the processors start and finish a frame; the monitor is the sender.
    /// </summary>
    public interface IResultProcessingChange : IServerChange
    {
        void ProcessingStarted(object sender);

        void ProcessingFinished(object sender);
    }
}

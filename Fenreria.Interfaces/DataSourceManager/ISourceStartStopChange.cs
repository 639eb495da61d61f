using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSourceManager
{
    /// <summary>
    /// Told when an ISourceStartStop (the sender) changes its status.
    /// </summary>
    public interface ISourceStartStopChange : IServerChange
    {
        void SourceStatusChanged(object sender);
    }
}

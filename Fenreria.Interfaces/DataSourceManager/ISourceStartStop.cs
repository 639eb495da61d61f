using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.DataSourceManager
{
    /// <summary>
    /// Starts and stops the frames of the selected data source.
    /// </summary>
    public interface ISourceStartStop : ISupportServerChange
    {
        DataSourceStatus Status { get; }

        void Start();

        void Stop();
    }
}

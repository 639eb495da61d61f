using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.RawDataSource
{
    /// <summary>
    /// Told when a camera (the sender) goes on or off line, or changes its frame format.
    /// </summary>
    public interface IRawDataSourceChange : IServerChange
    {
        void CameraOnlineChanged(object sender);

        void FrameFormatChanged(object sender);
    }
}

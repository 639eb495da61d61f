using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern;

namespace Fenreria.Shared
{
    /// <summary>
    /// Raises each camera change (on line, frame format) as an event; the camera is the sender.
    /// </summary>
    public class RawDataSourceRouter : SingletonRefObject, IRawDataSourceChange
    {
        /// <param name="name">Names the listener in traces.</param>
        public RawDataSourceRouter(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public event Void_Object CameraOnlineChange;

        public event Void_Object FrameFormatChange;

        public void CameraOnlineChanged(object sender) => CameraOnlineChange?.Invoke(sender);

        public void FrameFormatChanged(object sender) => FrameFormatChange?.Invoke(sender);
    }
}

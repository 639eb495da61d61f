using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each video trigger level change as an event; the video trigger is the sender.
    /// </summary>
    public class VideoTriggerRouter : SingletonRefObject, IVideoTriggerChange
    {
        /// <param name="name">Names the listener in traces.</param>
        public VideoTriggerRouter(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public event Void_Object VideoTriggerLevelChange;

        public void VideoTriggerLevelChanged(object sender) => VideoTriggerLevelChange?.Invoke(sender);
    }
}

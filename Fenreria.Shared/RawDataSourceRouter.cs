using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.TreePattern;

namespace Fenreria.Shared
{
    /// <summary>
    /// Raises each camera change as an event.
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

        public void CameraOnlineChanged(object sender) => CameraOnlineChange?.Invoke(sender);
    }
}

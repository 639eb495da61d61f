using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each exposure, gain and black level change of a camera as an event; the camera's IEGB is the sender.
    /// </summary>
    public class EGBRouter : SingletonRefObject, IEGBChange
    {
        /// <param name="name">Names the listener in traces.</param>
        public EGBRouter(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public event Void_Object ExposureChange;

        public event Void_Object GainChange;

        public event Void_Object BlacklevelChange;

        public event Void_Object ExposureRangeChange;

        public void ExposureChanged(object sender) => ExposureChange?.Invoke(sender);

        public void GainChanged(object sender) => GainChange?.Invoke(sender);

        public void BlacklevelChanged(object sender) => BlacklevelChange?.Invoke(sender);

        public void ExposureRangeChanged(object sender) => ExposureRangeChange?.Invoke(sender);
    }
}

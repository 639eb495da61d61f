using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Profiling.Client;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each change of the capture rate (frames per second) as an event.
    /// </summary>
    public class CaptureRateRouter : SingletonRefObject, ICaptureRateChange
    {
        public event Void_Int RateChange;

        public void CaptureRateChanged(int framesPerSecond) => RateChange?.Invoke(framesPerSecond);
    }
}

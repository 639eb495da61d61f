using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Profiling.Client;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each capture change as an event; the capture is the sender.
    /// </summary>
    public class CaptureChangeRouter : SingletonRefObject, ICaptureChange
    {
        public event Void_Object NumFramesToProcessChange;

        public void NumFramesToProcessChanged(object sender) => NumFramesToProcessChange?.Invoke(sender);
    }
}

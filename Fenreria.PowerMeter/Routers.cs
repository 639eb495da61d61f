using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.TreePattern;

namespace Fenreria.PowerMeter
{
    /// <summary>
    /// Passes every reading on to MeasureArrivedEvent.
    /// </summary>
    public class MeasureArrivedRouter : SingletonRefObject, IMeasureArrived
    {
        public event Void_Object MeasureArrivedEvent;

        public void MeasureArrived(MeasureArrivedEventArgs args)
        {
            MeasureArrivedEvent?.Invoke(args);
        }
    }

    /// <summary>
    /// Passes every unplug notice on to UnplugArrivedEvent.
    /// </summary>
    public class UnplugArrivedRouter : SingletonRefObject, IUnplugArrived
    {
        public event Void_Object UnplugArrivedEvent;

        public void UnplugArrived(object sender)
        {
            UnplugArrivedEvent?.Invoke(sender);
        }
    }
}

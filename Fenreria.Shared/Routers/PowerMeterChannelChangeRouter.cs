using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each channel change of the power meter in use as an event; the select-connect is
    /// the sender.
    /// </summary>
    public class PowerMeterChannelChangeRouter : SingletonRefObject, IPowerMeterChannelChange
    {
        public event Void_Object ChannelChange;

        public void PowerMeterChannelChanged(object sender) => ChannelChange?.Invoke(sender);
    }
}

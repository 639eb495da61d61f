using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.TreePattern;

namespace Fenreria.Shared
{
    /// <summary>
    /// Raises a change of the power meter in use as PMChanged: a select-connect reports the meter
    /// it selects through the channel it starts measuring on.
    /// </summary>
    public class PowerMeterChangeRouter : SingletonRefObject, IPowerMeterChannelChange
    {
        public event Void_Object PMChanged;

        public void PowerMeterChannelChanged(object sender) => PMChanged?.Invoke(sender);
    }
}

using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.TreePattern;

namespace Fenreria.Shared
{
    /// <summary>
    /// Raises a change of the power meter in use as PMChanged: a select-connect reports the meter
    /// it selects through the channel it starts measuring on. A meter's configuration (the
    /// sender) reports its range and wavelength changes as RangeChange and WavelengthChange.
    /// </summary>
    public class PowerMeterChangeRouter : SingletonRefObject, IPowerMeterChannelChange, IPowerMeterChange
    {
        public event Void_Object PMChanged;

        public event Void_Object RangeChange;

        public event Void_Object WavelengthChange;

        public void PowerMeterChannelChanged(object sender) => PMChanged?.Invoke(sender);

        void IPowerMeterChange.RangeChange(object sender) => RangeChange?.Invoke(sender);

        void IPowerMeterChange.WavelengthChange(object sender) => WavelengthChange?.Invoke(sender);
    }
}

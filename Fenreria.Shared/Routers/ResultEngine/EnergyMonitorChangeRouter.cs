using System;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Shared.Routers.ResultEngine
{
    /// <summary>
    /// Turns the energy monitor's change calls into events; the monitor is the sender.
    /// </summary>
    public class EnergyMonitorChangeRouter : MarshalByRefObject, IEnergyMonitorChange
    {
        public event Void_Object PowerEnergyChange;
        public event Void_Object StateChange;

        void IEnergyMonitorChange.PowerEnergyChange(object sender) => PowerEnergyChange?.Invoke(sender);
        void IEnergyMonitorChange.StateChange(object sender) => StateChange?.Invoke(sender);
    }
}

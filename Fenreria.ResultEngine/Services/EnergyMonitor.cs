/*
 * Holds the monitor type and its multiplier and reports each set to listeners and then to the
 * owner's action. A late listener gets both values through EventRefresh.
 */
using System;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine.Services
{
    /// <summary>
    /// What the frame totals measure and their factor to watts or joules; power and 1 at start.
    /// </summary>
    public class EnergyMonitor : MarshalByRefObject, IEnergyMonitor
    {
        private readonly ServerChangeCollection<IEnergyMonitorChange> _callbacks = new ServerChangeCollection<IEnergyMonitorChange>(nameof(EnergyMonitor));
        private readonly Action _changed;
        private EnergyMonitorType _emType;
        /// <summary>
        /// Starts at 1; the type starts at its enum's zero value.
        /// </summary>
        private double _multiplier = 1;

        public EnergyMonitor(Action changed)
        {
            _changed = changed;
        }

        public EnergyMonitorType EMType
        {
            get => _emType;
            set
            {
                _emType = value;
                // A type change is reported as PowerEnergyChange and a multiplier change as
                // StateChange. Neither setter compares with the old value, so a repeated set still
                // notifies.
                _callbacks.CallAll(c => c.PowerEnergyChange(this));
                _changed?.Invoke();
            }
        }

        public double Multiplier
        {
            get => _multiplier;
            set
            {
                _multiplier = value;
                _callbacks.CallAll(c => c.StateChange(this));
                _changed?.Invoke();
            }
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IEnergyMonitorChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IEnergyMonitorChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            if (callback is IEnergyMonitorChange change)
            {
                // Sends the type change before the multiplier change; a callback of another kind
                // gets nothing.
                change.PowerEnergyChange(this);
                change.StateChange(this);
            }
        }
    }
}

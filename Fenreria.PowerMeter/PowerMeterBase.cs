using Fenreria.Interfaces.PowerMeter;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.PowerMeter
{
    /// <summary>
    /// What every power meter driver's meter holds: the selected meter and channel, the latest
    /// reading, trigger and scale, and the listeners to channel, trigger and wavelength changes.
    /// </summary>
    public abstract class PowerMeterBase : SingletonRefObject, IPowerMeter, ISupportServerChange
    {
        protected PMMeasurement _reading;
        protected short _channel;
        protected bool _trigger;
        protected double _scale = 1.0;
        protected IPMInfo _pmInfo;

        protected readonly ServerChangeCollection<IPowerMeterChannelChange> _powerMeterChannelChangeCallbacks = new ServerChangeCollection<IPowerMeterChannelChange>();
        protected readonly ServerChangeCollection<IPowerMeterTriggerChange> _powerMeterTriggerChangeCallbacks = new ServerChangeCollection<IPowerMeterTriggerChange>();
        protected readonly ServerChangeCollection<IPowerMeterWavelengthChange> _powerMeterWaveLengthChangeCallbacks = new ServerChangeCollection<IPowerMeterWavelengthChange>();

        public abstract short Channel { get; set; }

        public virtual bool Trigger
        {
            get { return _trigger; }
            set { _trigger = value; }
        }

        public abstract string[] AvailableWaveLengths { get; }

        public abstract string WaveLength { get; set; }

        public PMMeasurement Reading => _reading;

        /// <summary>
        /// A factor the user sets for the meter; it is saved with the meter's state.
        /// </summary>
        public double Scale
        {
            get { return _scale; }
            set { _scale = value; }
        }

        /// <summary>
        /// Takes channel, trigger and wavelength listeners; a listener of several kinds joins each.
        /// </summary>
        public virtual bool AddCallback(IServerChange callback)
        {
            bool added = _powerMeterChannelChangeCallbacks.AddCallback(callback as IPowerMeterChannelChange);
            added |= _powerMeterTriggerChangeCallbacks.AddCallback(callback as IPowerMeterTriggerChange);
            added |= _powerMeterWaveLengthChangeCallbacks.AddCallback(callback as IPowerMeterWavelengthChange);
            return added;
        }

        public virtual bool RemoveCallback(IServerChange callback)
        {
            bool removed = _powerMeterChannelChangeCallbacks.RemoveCallback(callback as IPowerMeterChannelChange);
            removed |= _powerMeterTriggerChangeCallbacks.RemoveCallback(callback as IPowerMeterTriggerChange);
            removed |= _powerMeterWaveLengthChangeCallbacks.RemoveCallback(callback as IPowerMeterWavelengthChange);
            return removed;
        }

        public virtual void EventRefresh(IServerChange callback)
        {
            (callback as IPowerMeterChannelChange)?.PowerMeterChannelChanged(this);
            (callback as IPowerMeterTriggerChange)?.PowerMeterTriggerChanged(this);
            (callback as IPowerMeterWavelengthChange)?.PowerMeterWavelengthChanged(this);
        }
    }
}

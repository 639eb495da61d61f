using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PowerMeter
{
    /// <summary>
    /// The connected meter: the channel it measures and its latest reading.
    /// </summary>
    public interface IPowerMeter
    {
        /// <summary>
        /// Channels count from 0; setting one starts measuring on it.
        /// </summary>
        short Channel { get; set; }

        /// <summary>
        /// The latest reading, its value scaled to the SI prefix in its units (e.g. 250 "mW").
        /// </summary>
        PMMeasurement Reading { get; }
    }

    /// <summary>
    /// Called with the meter when its channel changes.
    /// </summary>
    public interface IPowerMeterChannelChange : IServerChange
    {
        void PowerMeterChannelChanged(object sender);
    }

    /// <summary>
    /// Called with the meter when its external trigger is switched.
    /// </summary>
    public interface IPowerMeterTriggerChange : IServerChange
    {
        void PowerMeterTriggerChanged(object sender);
    }

    /// <summary>
    /// Called with the meter when its wavelength changes.
    /// </summary>
    public interface IPowerMeterWavelengthChange : IServerChange
    {
        void PowerMeterWavelengthChanged(object sender);
    }
}

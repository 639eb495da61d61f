using System;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PowerMeter
{
    /// <summary>
    /// One reading of a channel. Time is a Windows file time of the host clock.
    /// </summary>
    [Serializable]
    public struct PMMeasurement
    {
        public short Channel { get; set; }
        public long Time { get; set; }
        public double Value { get; set; }
        public string Units { get; set; }
    }

    /// <summary>
    /// Carries a reading; Measurement is a field so its parts can be written in place.
    /// </summary>
    [Serializable]
    public class MeasureArrivedEventArgs : EventArgs
    {
        public PMMeasurement Measurement;
    }

    /// <summary>
    /// The measurement mode of a channel: Energy reads in J, Average (power) in W.
    /// </summary>
    public enum PMMeasurementMode
    {
        Average,
        Energy,
        PM_MODE_ENERGY = Energy,
    }

    /// <summary>
    /// What a sample holds: the upper 16 bits of its status word.
    /// </summary>
    public enum PMMeasurementType
    {
        MeasurementTypeScalar,
        MeasurementTypeEnergy,
        MeasurementTypePRF,
        MeasurementTypeWavelenght,
    }

    /// <summary>
    /// The state of a sample: the lower 16 bits of its status word.
    /// </summary>
    public enum PMSampleStatus
    {
        PMSampleStatusOK = 0,
        PMSampleStatusWarning = 2,
    }

    /// <summary>
    /// Called for every reading the meter streams.
    /// </summary>
    public interface IMeasureArrived : IServerChange
    {
        void MeasureArrived(MeasureArrivedEventArgs args);
    }

    /// <summary>
    /// Called when a meter is unplugged (or plugged); the argument is the API.
    /// </summary>
    public interface IUnplugArrived : IServerChange
    {
        void UnplugArrived(object sender);
    }
}

using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.PowerMeter
{
    /// <summary>
    /// The range and wavelength settings of the connected meter, as the meter names them.
    /// </summary>
    public interface IPowerMeterConfig
    {
        string[] AvailableRanges { get; }
        string Range { get; set; }
        string[] AvailableWaveLengths { get; }
        string WaveLength { get; set; }
        bool WavelengthsAreDiscrete { get; }
        int MinWavelength { get; }
        int MaxWavelength { get; }
    }

    /// <summary>
    /// Called with the configuration when its range or wavelength changes.
    /// </summary>
    public interface IPowerMeterChange : IServerChange
    {
        void RangeChange(object sender);
        void WavelengthChange(object sender);
    }
}

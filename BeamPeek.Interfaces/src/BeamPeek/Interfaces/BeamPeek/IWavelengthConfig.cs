/*
 * Exposes the wavelength as a settable int, plus whether it can be configured now.
 */
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.Interfaces.BeamPeek {
    public interface IWavelengthConfig : ISupportServerChange {
        int Wavelength { get; set; }
        bool ConfigurationIsAvailable { get; }
    }
}

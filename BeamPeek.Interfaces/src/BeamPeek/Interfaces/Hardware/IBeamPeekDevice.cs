/*
 * Models one device session: connect to an IBPInfo, read its state, and write its ID, wavelength,
 * beam-width basis and offsets. Wavelength is a string here but an int in IWavelengthConfig, so
 * callers convert between the two.
 */
using BeamPeek.Interfaces.Common;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Configuration;
using EvsaLix.Results;

namespace BeamPeek.Interfaces.Hardware
{
    /// <summary>
    /// Temperature severity, ordered from NORMAL through Hot.
    /// </summary>
    public enum TempIndicator
    {
        /// <summary>
        /// NORMAL is 0, so it is also the value of any TempIndicator field never assigned.
        /// </summary>
        NORMAL,
        FAN,
        Hot
    }

    public interface IBPDevice : ISupportServerChange, IPersistent
    {
        IBPInfo CurrentDevice { get; }
        bool IsConnectedTo(IBPInfo device);
        bool Connect(IBPInfo deviceInfo);
        void Disconnect();

        //Device State, read Only
        string SN { get; }
        string Camera { get; }
        string PowerMeter { get; }
        TempIndicator BodyTemperature { get; }
        TempIndicator CameraTemperature { get; }

        //Writable State
        string ID { get; set; }
        string Wavelength { get; set; }
        BeamWidthBasisType BeamwidthBasis { get; set; }

        string FocalPlaneOffset { get; }
        string XOffset { get; }
        string YOffset { get; }
        /// <summary>
        /// The offsets are read separately but written as a pair, and FocalPlaneOffset has no
        /// setter here.
        /// </summary>
        void SetXYOffset(string xOffset, string yOffset);

    }
}

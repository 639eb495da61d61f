/*
 * Exposes device values as raw strings over the ISerialPort passed to SetPort. Most are read-only,
 * but ID, WL and BWBasis can be set, and the two offsets are written together by SetXYOffset.
 */
namespace BeamPeek.Interfaces.Hardware {
    public interface IBPPortCommunicator {
        void SetPort(ISerialPort port);

        string FocalPlaneOffset { get; }
        string XOffset { get; }
        string YOffset { get; }
        void SetXYOffset(string x, string y);
        string SerialNumber { get; }
        string BodyTemp { get; }
        string CameraTemp { get; }
        string CameraSN { get; }
        string PowerMeterSN { get; }
        string ID { get; set; }
        string WL { get; set; }
        string BWBasis { get; set; }
    }
}

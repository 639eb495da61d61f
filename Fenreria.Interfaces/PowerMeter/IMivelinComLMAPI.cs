namespace Fenreria.Interfaces.PowerMeter
{
    /// <summary>
    /// The power meter driver's COM measurement library as a managed API: one open device at a
    /// time, every call answers a PMReturnType instead of throwing. Channels count from 0.
    /// </summary>
    public interface IMivelinComLMAPI
    {
        PMReturnType ScanUSB(out object SerialNumbers);
        PMReturnType OpenUSBDevice(string SerialNumber);
        PMReturnType CloseDevice();
        bool DeviceIsOpen();
        PMReturnType ResetAllDevices();
        PMReturnType GetDeviceInfo(out string DeviceName, out string ROMVersion, out string SerialNumber);
        PMReturnType GetSensorInfo(int Channel, out string SerialNumber, out string HeadType, out string HeadName);
        PMReturnType Write(string Command);
        PMReturnType Read(out string reply);

        PMReturnType StartStream(int Channel);
        PMReturnType StopAllStreams();
        PMReturnType EnableImmediateMode(int Channel);
        PMReturnType GetCurrentMeasurementMode(int Channel, out PMMeasurementMode mode);
        PMReturnType SetExtTrigOnOff(int Channel, int Index);

        PMReturnType GetRanges(int Channel, out int Index, out object Options);
        PMReturnType SetRange(int Channel, int Index);
        PMReturnType GetWavelengths(int Channel, out int Index, out object Options);
        PMReturnType SetWavelength(int Channel, int Index);
        PMReturnType GetWavelengthsExtra(int Channel, out bool Modifiable, out int minWavelength, out int maxWavelength);
        PMReturnType ModifyWavelength(int Channel, int Index, int Wavelength);

        /// <summary>
        /// The limits of the last successful GetWavelengthsExtra.
        /// </summary>
        int MinWavelength { get; }
        int MaxWavelength { get; }

        /// <summary>
        /// Releases the COM object and creates a fresh one; the open device is closed.
        /// </summary>
        void ResetAPI();
    }
}

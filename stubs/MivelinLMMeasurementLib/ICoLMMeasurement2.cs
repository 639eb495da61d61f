// Stands in for the vendor's COM measurement library (the type-library import of its USB power
// meter driver): the automation interface, with the members the power meter wrapper calls.
namespace MivelinLMMeasurementLib
{
    /// <summary>
    /// Raised when samples of a streaming channel wait to be read with GetData.
    /// </summary>
    public delegate void DataReadyEventHandler(int hDevice, int channel);

    /// <summary>
    /// Raised when a meter is plugged in or pulled out.
    /// </summary>
    public delegate void PlugAndPlayEventHandler();

    /// <summary>
    /// Every device call takes the handle from OpenUSBDevice; channels count from 0. A refused
    /// call throws a COMException with the library's HRESULT.
    /// </summary>
    public interface ICoLMMeasurement2
    {
        void GetDriverVersion(out string info);
        void GetVersion(out int version);
        void ScanUSB(out object serialNumbers);
        void ScanWireless(out object serialNumbers);
        void GetKnownWirelessDevices(out object serialNumbers);
        void OpenUSBDevice(string serialNumber, out int hDevice);
        void OpenWirelessDevice(string serialNumber, out int hDevice);
        void Close(int hDevice);
        void CloseAll();
        void ResetAllDevices();
        void ResetDevice(int hDevice);
        void GetDeviceInfo(int hDevice, out string deviceName, out string romVersion, out string serialNumber);
        void GetSensorInfo(int hDevice, int channel, out string serialNumber, out string headType, out string headName);
        void IsSensorExists(int hDevice, int channel, out bool exists);
        void StartStream(int hDevice, int channel);
        void StopStream(int hDevice, int channel);
        void StopAllStreams();
        void ConfigureStreamMode(int hDevice, int channel, int mode, int nValue);
        void GetData(int hDevice, int channel, out object values, out object timestamps, out object status);
        void GetDiffuser(int hDevice, int channel, out int index, out object options);
        void SetDiffuser(int hDevice, int channel, int index);
        void GetFilter(int hDevice, int channel, out int index, out object options);
        void SetFilter(int hDevice, int channel, int index);
        void GetMeasurementMode(int hDevice, int channel, out int index, out object options);
        void SetMeasurementMode(int hDevice, int channel, int index);
        void GetPulseLengths(int hDevice, int channel, out int index, out object options);
        void SetPulseLength(int hDevice, int channel, int index);
        void GetRanges(int hDevice, int channel, out int index, out object options);
        void SetRange(int hDevice, int channel, int index);
        void GetThreshold(int hDevice, int channel, out int index, out object options);
        void SetThreshold(int hDevice, int channel, int index);
        void GetWavelengths(int hDevice, int channel, out int index, out object options);
        void SetWavelength(int hDevice, int channel, int index);
        void GetWavelengthsExtra(int hDevice, int channel, out bool modifiable, out int minWavelength, out int maxWavelength);
        void AddWavelength(int hDevice, int channel, int wavelength);
        void DeleteWavelength(int hDevice, int channel, int index);
        void ModifyWavelength(int hDevice, int channel, int index, int wavelength);
        void GetExtTrigModes(int hDevice, out int index, out object options);
        void SetExtTrigMode(int hDevice, int index);
        void GetExtTrigOnOff(int hDevice, int channel, out int index, out object options);
        void SetExtTrigOnOff(int hDevice, int channel, int index);
        void GetExtTrigWindowTime(int hDevice, out int windowTime);
        void SetExtTrigWindowTime(int hDevice, int windowTime);
        void GetErrorFromCode(int errorCode, out string errorString);
        void SaveSettings(int hDevice, int channel);
        void Read(int hDevice, out string reply);
        void Write(int hDevice, string command);
    }
}

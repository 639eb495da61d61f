// Stands in for the vendor's COM measurement library: its measurement object, which opens the
// simulated meters (SimulatedMeters), reads and sets their choices and streams their readings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace MivelinLMMeasurementLib
{
    /// <summary>
    /// While a channel streams, DataReady fires every 50 ms; GetData then hands over the samples
    /// taken since the last call: the head's value with ±0.5 % noise, as many per event as the
    /// burst length in burst mode, else five.
    /// </summary>
    public class CoLMMeasurement : ICoLMMeasurement2
    {
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        private const int USB_DEVICE_NOT_FOUND = unchecked((int)0x80040200);
        private const int ILLEGAL_HANDLE = unchecked((int)0x80040202);
        private const int SENSOR_NOT_ATTACHED = unchecked((int)0x80040300);
        private const int StreamPeriod = 50;
        private const int MaxBuffered = 1000;

        private static int _lastHandle;
        private static readonly Random _random = new Random();
        private readonly Dictionary<int, SimulatedMeter> _handles = new Dictionary<int, SimulatedMeter>();
        private readonly Dictionary<int, string> _replies = new Dictionary<int, string>();
        private readonly List<Stream> _streams = new List<Stream>();

        public event DataReadyEventHandler DataReady;
        public event PlugAndPlayEventHandler PlugAndPlay;

        public CoLMMeasurement()
        {
            SimulatedMeters.PlugAndPlay += OnPlugAndPlay;
        }

        private void OnPlugAndPlay(SimulatedMeter meter)
        {
            lock (SimulatedMeters.Sync)
            {
                if (!meter.Plugged)
                    StopStreams(s => s.Meter == meter);
            }
            PlugAndPlay?.Invoke();
        }

        public void GetDriverVersion(out string info) => info = "1.0 (simulated)";

        public void GetVersion(out int version) => version = 1;

        /// <summary>
        /// The serials of the plugged meters, null when there is none.
        /// </summary>
        public void ScanUSB(out object serialNumbers)
        {
            lock (SimulatedMeters.Sync)
            {
                var serials = SimulatedMeters.Devices.Where(m => m.Plugged).Select(m => m.Serial).ToArray();
                serialNumbers = serials.Length == 0 ? null : serials;
            }
        }

        public void ScanWireless(out object serialNumbers) => serialNumbers = null;

        public void GetKnownWirelessDevices(out object serialNumbers) => serialNumbers = null;

        public void OpenUSBDevice(string serialNumber, out int hDevice)
        {
            lock (SimulatedMeters.Sync)
            {
                var meter = SimulatedMeters.Devices.FirstOrDefault(m => m.Plugged && m.Serial == serialNumber);
                if (meter == null)
                    throw Refuse(USB_DEVICE_NOT_FOUND, "No meter " + serialNumber + " on the USB bus");
                hDevice = Interlocked.Increment(ref _lastHandle);
                _handles[hDevice] = meter;
            }
        }

        public void OpenWirelessDevice(string serialNumber, out int hDevice) => throw Refuse(USB_DEVICE_NOT_FOUND, "No wireless meters");

        /// <summary>
        /// Also closes the handle of a meter that was pulled out.
        /// </summary>
        public void Close(int hDevice)
        {
            lock (SimulatedMeters.Sync)
            {
                if (!_handles.Remove(hDevice))
                    throw Refuse(ILLEGAL_HANDLE, "Illegal device handle");
                StopStreams(s => s.Handle == hDevice);
            }
        }

        public void CloseAll()
        {
            lock (SimulatedMeters.Sync)
            {
                StopStreams(s => true);
                _handles.Clear();
            }
        }

        public void ResetAllDevices()
        {
        }

        public void ResetDevice(int hDevice)
        {
            lock (SimulatedMeters.Sync)
                Meter(hDevice);
        }

        public void GetDeviceInfo(int hDevice, out string deviceName, out string romVersion, out string serialNumber)
        {
            lock (SimulatedMeters.Sync)
            {
                var meter = Meter(hDevice);
                deviceName = meter.Model;
                romVersion = meter.RomVersion;
                serialNumber = meter.Serial;
            }
        }

        public void GetSensorInfo(int hDevice, int channel, out string serialNumber, out string headType, out string headName)
        {
            lock (SimulatedMeters.Sync)
            {
                var head = Channel(hDevice, channel);
                serialNumber = head.SensorSerial;
                headType = head.HeadType;
                headName = head.HeadName;
            }
        }

        public void IsSensorExists(int hDevice, int channel, out bool exists)
        {
            lock (SimulatedMeters.Sync)
            {
                var meter = Meter(hDevice);
                exists = channel >= 0 && channel < meter.Channels.Count && meter.Channels[channel] != null;
            }
        }

        public void StartStream(int hDevice, int channel)
        {
            lock (SimulatedMeters.Sync)
            {
                Channel(hDevice, channel);
                if (_streams.Any(s => s.Handle == hDevice && s.Channel == channel))
                    return;
                var stream = new Stream { Handle = hDevice, Channel = channel, Meter = _handles[hDevice], Start = DateTime.Now };
                stream.Timer = new Timer(_ => Tick(stream), null, StreamPeriod, StreamPeriod);
                _streams.Add(stream);
            }
        }

        public void StopStream(int hDevice, int channel)
        {
            lock (SimulatedMeters.Sync)
            {
                Meter(hDevice);
                StopStreams(s => s.Handle == hDevice && s.Channel == channel);
            }
        }

        public void StopAllStreams()
        {
            lock (SimulatedMeters.Sync)
                StopStreams(s => true);
        }

        public void ConfigureStreamMode(int hDevice, int channel, int mode, int nValue)
        {
            lock (SimulatedMeters.Sync)
            {
                var head = Channel(hDevice, channel);
                if ((mode != 0 && mode != 2) || nValue < 0)
                    throw Refuse(E_INVALIDARG, "Unknown stream mode");
                head.StreamMode = mode;
                head.BurstLength = nValue;
            }
        }

        /// <summary>
        /// Every sample is a scalar with status OK (status word 0).
        /// </summary>
        public void GetData(int hDevice, int channel, out object values, out object timestamps, out object status)
        {
            lock (SimulatedMeters.Sync)
            {
                Channel(hDevice, channel);
                var stream = _streams.FirstOrDefault(s => s.Handle == hDevice && s.Channel == channel);
                var v = stream?.Values.ToArray() ?? new double[0];
                timestamps = stream?.Times.ToArray() ?? new double[0];
                values = v;
                status = new int[v.Length];
                stream?.Values.Clear();
                stream?.Times.Clear();
            }
        }

        public void GetDiffuser(int hDevice, int channel, out int index, out object options) => GetOption(hDevice, channel, "Diffuser", out index, out options);

        public void SetDiffuser(int hDevice, int channel, int index) => SetOption(hDevice, channel, "Diffuser", index);

        public void GetFilter(int hDevice, int channel, out int index, out object options) => GetOption(hDevice, channel, "Filter", out index, out options);

        public void SetFilter(int hDevice, int channel, int index) => SetOption(hDevice, channel, "Filter", index);

        public void GetMeasurementMode(int hDevice, int channel, out int index, out object options) => GetOption(hDevice, channel, "MeasurementMode", out index, out options);

        public void SetMeasurementMode(int hDevice, int channel, int index) => SetOption(hDevice, channel, "MeasurementMode", index);

        public void GetPulseLengths(int hDevice, int channel, out int index, out object options) => GetOption(hDevice, channel, "PulseLength", out index, out options);

        public void SetPulseLength(int hDevice, int channel, int index) => SetOption(hDevice, channel, "PulseLength", index);

        public void GetRanges(int hDevice, int channel, out int index, out object options) => GetOption(hDevice, channel, "Range", out index, out options);

        public void SetRange(int hDevice, int channel, int index) => SetOption(hDevice, channel, "Range", index);

        public void GetThreshold(int hDevice, int channel, out int index, out object options) => GetOption(hDevice, channel, "Threshold", out index, out options);

        public void SetThreshold(int hDevice, int channel, int index) => SetOption(hDevice, channel, "Threshold", index);

        public void GetWavelengths(int hDevice, int channel, out int index, out object options) => GetOption(hDevice, channel, "Wavelength", out index, out options);

        public void SetWavelength(int hDevice, int channel, int index) => SetOption(hDevice, channel, "Wavelength", index);

        public void GetExtTrigOnOff(int hDevice, int channel, out int index, out object options) => GetOption(hDevice, channel, "ExtTrigOnOff", out index, out options);

        public void SetExtTrigOnOff(int hDevice, int channel, int index) => SetOption(hDevice, channel, "ExtTrigOnOff", index);

        public void GetWavelengthsExtra(int hDevice, int channel, out bool modifiable, out int minWavelength, out int maxWavelength)
        {
            lock (SimulatedMeters.Sync)
            {
                var head = Channel(hDevice, channel);
                modifiable = head.WavelengthsModifiable;
                minWavelength = head.MinWavelength;
                maxWavelength = head.MaxWavelength;
            }
        }

        public void AddWavelength(int hDevice, int channel, int wavelength)
        {
            lock (SimulatedMeters.Sync)
                EditableWavelengths(hDevice, channel, wavelength).Items.Add(wavelength.ToString());
        }

        public void DeleteWavelength(int hDevice, int channel, int index)
        {
            lock (SimulatedMeters.Sync)
            {
                var list = EditableWavelengths(hDevice, channel, Channel(hDevice, channel).MinWavelength);
                if (index < 0 || index >= list.Items.Count || list.Items.Count == 1)
                    throw Refuse(E_INVALIDARG, "Wavelength index out of range");
                list.Items.RemoveAt(index);
                list.Index = Math.Min(list.Index, list.Items.Count - 1);
            }
        }

        /// <summary>
        /// Writes the wavelength into the entry (counted from 0) and selects it.
        /// </summary>
        public void ModifyWavelength(int hDevice, int channel, int index, int wavelength)
        {
            lock (SimulatedMeters.Sync)
            {
                var list = EditableWavelengths(hDevice, channel, wavelength);
                if (index < 0 || index >= list.Items.Count)
                    throw Refuse(E_INVALIDARG, "Wavelength index out of range");
                list.Items[index] = wavelength.ToString();
                list.Index = index;
            }
        }

        public void GetExtTrigModes(int hDevice, out int index, out object options) => throw NoExternalTrigger(hDevice);

        public void SetExtTrigMode(int hDevice, int index) => throw NoExternalTrigger(hDevice);

        public void GetExtTrigWindowTime(int hDevice, out int windowTime) => throw NoExternalTrigger(hDevice);

        public void SetExtTrigWindowTime(int hDevice, int windowTime) => throw NoExternalTrigger(hDevice);

        public void GetErrorFromCode(int errorCode, out string errorString) => errorString = string.Format("Error 0x{0:X8}", errorCode);

        public void SaveSettings(int hDevice, int channel)
        {
            lock (SimulatedMeters.Sync)
                Channel(hDevice, channel);
        }

        /// <summary>
        /// The reply to the last command written; every command is acknowledged with "*".
        /// </summary>
        public void Read(int hDevice, out string reply)
        {
            lock (SimulatedMeters.Sync)
            {
                Meter(hDevice);
                if (_replies.TryGetValue(hDevice, out reply))
                    _replies.Remove(hDevice);
                else
                    reply = "";
            }
        }

        public void Write(int hDevice, string command)
        {
            lock (SimulatedMeters.Sync)
            {
                Meter(hDevice);
                _replies[hDevice] = "*";
            }
        }

        private void Tick(Stream stream)
        {
            lock (SimulatedMeters.Sync)
            {
                if (!_streams.Contains(stream))
                    return;
                var head = stream.Meter.Channels[stream.Channel];
                int count = head.StreamMode == 2 && head.BurstLength > 0 ? head.BurstLength : 5;
                for (int i = 0; i < count; i++)
                {
                    stream.Values.Add(head.Value * (1 + 0.01 * (_random.NextDouble() - 0.5)));
                    stream.Times.Add((DateTime.Now - stream.Start).TotalMilliseconds);
                }
                if (stream.Values.Count > MaxBuffered)
                {
                    stream.Values.RemoveRange(0, stream.Values.Count - MaxBuffered);
                    stream.Times.RemoveRange(0, stream.Times.Count - MaxBuffered);
                }
            }
            DataReady?.Invoke(stream.Handle, stream.Channel);
        }

        private void StopStreams(Func<Stream, bool> which)
        {
            foreach (var stream in _streams.Where(which).ToList())
            {
                stream.Timer.Dispose();
                _streams.Remove(stream);
            }
        }

        private SimulatedMeter Meter(int hDevice)
        {
            if (!_handles.TryGetValue(hDevice, out var meter))
                throw Refuse(ILLEGAL_HANDLE, "Illegal device handle");
            if (!meter.Plugged)
                throw Refuse(USB_DEVICE_NOT_FOUND, "Meter " + meter.Serial + " was unplugged");
            return meter;
        }

        private SimulatedChannel Channel(int hDevice, int channel)
        {
            var meter = Meter(hDevice);
            if (channel < 0 || channel >= meter.Channels.Count || meter.Channels[channel] == null)
                throw Refuse(SENSOR_NOT_ATTACHED, "No sensor on channel " + channel);
            return meter.Channels[channel];
        }

        private OptionList Option(int hDevice, int channel, string name)
        {
            if (!Channel(hDevice, channel).Options.TryGetValue(name, out var list))
                throw Refuse(E_NOTIMPL, name + " does not apply to this sensor");
            return list;
        }

        private void GetOption(int hDevice, int channel, string name, out int index, out object options)
        {
            lock (SimulatedMeters.Sync)
            {
                var list = Option(hDevice, channel, name);
                index = list.Index;
                options = list.Items.ToArray();
            }
        }

        private void SetOption(int hDevice, int channel, string name, int index)
        {
            lock (SimulatedMeters.Sync)
            {
                var list = Option(hDevice, channel, name);
                if (index < 0 || index >= list.Items.Count)
                    throw Refuse(E_INVALIDARG, name + " index out of range");
                list.Index = index;
            }
        }

        /// <summary>
        /// The wavelength list of a head whose wavelengths may be edited, for a value within its limits.
        /// </summary>
        private OptionList EditableWavelengths(int hDevice, int channel, int wavelength)
        {
            var head = Channel(hDevice, channel);
            if (!head.WavelengthsModifiable)
                throw Refuse(E_NOTIMPL, "The sensor has fixed wavelengths");
            if (wavelength < head.MinWavelength || wavelength > head.MaxWavelength)
                throw Refuse(E_INVALIDARG, "Wavelength outside the sensor's limits");
            return Option(hDevice, channel, "Wavelength");
        }

        private Exception NoExternalTrigger(int hDevice)
        {
            lock (SimulatedMeters.Sync)
                Meter(hDevice);
            return Refuse(E_NOTIMPL, "The meter has no external trigger input");
        }

        private static COMException Refuse(int hresult, string message) => new COMException(message, hresult);

        private class Stream
        {
            public int Handle;
            public int Channel;
            public SimulatedMeter Meter;
            public DateTime Start;
            public Timer Timer;
            public readonly List<double> Values = new List<double>();
            public readonly List<double> Times = new List<double>();
        }
    }
}

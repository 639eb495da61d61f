namespace Mivelin.PowerMeter.ComLM 
{
    using Fenreria.Interfaces.PowerMeter;
    using Fenreria.Shared;
    using Fenreria.TreePattern.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Versioning;


    /// <summary>
    /// This class is a wrapper for the MivelinLMMeasurement.CoLMMeasurement COM object. 
    /// The class converts the unmanaged COM object to a manged c# class.
    /// </summary>

    public partial class MivelinComLMAPI : Fenreria.Interfaces.PowerMeter.IMivelinComLMAPI, ISupportServerChange, IDisposable 
    {
        // List to store the error messages
        public List<string> _errorList = new List<string>();

        //---------------------------------------------------------------
        // To support managed Interface
        //---------------------------------------------------------------

        // Buffer for storing the last returned sampled measurement value
        // The buffer is updated by the DataReady event function.
        readonly MeasureArrivedEventArgs _lastSample = new MeasureArrivedEventArgs();

        // Serverchange callback containers
        readonly ServerChangeCollection<IMeasureArrived> _measure_callbacks = 
            new ServerChangeCollection<IMeasureArrived>();
        /// <summary>
        /// Unplug subscribers are kept apart from measurement subscribers, so each event type
        /// reaches only its own collection.
        /// </summary>
        readonly ServerChangeCollection<IUnplugArrived> _unplug_callbacks =
            new ServerChangeCollection<IUnplugArrived>();

        // Define a handle to the CoLMMeasurement COM object
        MivelinLMMeasurementLib.CoLMMeasurement _ComLMObject = null;
        /// <summary>
        /// A handle of 0 means no device is open. DeviceIsOpen and the open methods rely on this,
        /// and CloseDevice writes 0 back.
        /// </summary>
        int _deviceHandle = 0;
        bool _disposed = false;

        /// <summary>
        /// These two fields are overwritten for each sample in a batch, so after an event they
        /// reflect only the last sample.
        /// </summary>
        string _lastPMStatus;
        string _lastPMTimeStamp;
        /// <summary>
        /// Class constructor
        /// </summary>
        public MivelinComLMAPI() 
        {
            // The COM object and its event handlers are set up here. No method can be used before
            // construction completes.
            InitializeAPI();
        }

        /// <summary>
        /// Resets the API object.
        /// This function is rarely needed, but will restore the COM object to default settings.
        /// </summary>
        public void ResetAPI() 
        {
            // Dispose runs before InitializeAPI, so the old COM object is released before a new
            // one replaces it. The open handle is not carried over.
            Dispose();
            InitializeAPI();
        }

        //---------------------------------------------------------------
        // To support managed Interface
        //---------------------------------------------------------------

        /// <summary>
        /// Event handler that is called by the MivelinLM6.COM object when measured data is available from the device 
        /// </summary>
        /// <param name="hDevice">The handle to the device</param>
        /// <param name="channel">Channel number</param>
        private void _ComLMObject_DataReady(int hDevice, int channel) 
        {
            try 
            {
                object ArrayValue, ArrayTimestamp, ArrayStatus;
                PMMeasurementMode mode;

                // The measurement mode is read again on every DataReady so the sample gets the
                // right units. If that query fails, the whole batch for this event is dropped
                // without notifying anyone.
                if (GetCurrentMeasurementMode(channel, out mode) != PMReturnType.PM_OK)
                {
                    return;
                }
                ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetData(
                    hDevice,            // Device ID
                    channel,            // Channel [1-4] or, for wireless devices, 0 (on Sender) or 0/1 (see Receiver below)
                    out ArrayValue,     // Vector with measurement data
                    out ArrayTimestamp, // Vector with measurement timestamps
                    out ArrayStatus);   // Vector with status

                // An empty value vector means nothing arrived for this channel, so no subscriber
                // is called. The casts assume the COM call returns double and int arrays.
                if (((double[])ArrayValue).Length > 0)
                {
                    /* 
                     * measured unit share the return value (ArrayValue) with additional measurement 
                     * parameters
                     * (PMMeasurementType).            
                     */
                    double[] valuesData = (double[])ArrayValue;             // A vector containing the measured data
                    double[] timeData = (double[])ArrayTimestamp;           // A vector containing the time stamps
                    int[] statusData = (int[])ArrayStatus;                  // A vector containing the status

                    /* 
                     * measured unit share the return value (ArrayValue) with additional measurement 
                     * parameters (PMMeasurementType).            
                     */
                    string Energy = "";      // measured Energy
                    string PRF = "";         // measured PulseRepetitionRate
                    string Wavelength = "";  // The wavelength setting of this device
                    PMMeasurementType statMeasurementType = 0;
                    PMSampleStatus statSampleStatus = 0;

                    // timeData and statusData are indexed with the length of valuesData, so all
                    // three vectors are expected to have the same length. If a shorter one throws,
                    // the outer catch swallows it and the remaining samples of the batch are lost.
                    for (int i = 0; i < valuesData.Length; i++) 
                    {
                        _lastPMTimeStamp = timeData[i].ToString();
                        // The status word packs two fields. Division by 0x10000 takes the upper 16
                        // bits as the measurement type, and the remainder takes the lower 16 bits
                        // as the sample status. For example, 0x00030002 (196610) splits into type
                        // 3 and status 2. Enum.Parse accepts the number as a string and returns
                        // that value even if no enum member is defined for it.
                        statMeasurementType = (PMMeasurementType)Enum.Parse(statMeasurementType.GetType(),
                            (statusData[i] / 0x10000).ToString());
                        statSampleStatus = (PMSampleStatus)Enum.Parse(statSampleStatus.GetType(),
                            (statusData[i] % 0x10000).ToString());

                        switch (statMeasurementType) 
                        {
                            case PMMeasurementType.MeasurementTypeScalar:
                            {
                                // DecodeStatusMessage gets the whole 32-bit status word, not just
                                // the lower half. For a scalar sample the text therefore depends
                                // on both fields together.
                                _lastPMStatus = DecodeStatusMessage(statusData[i]);

                                // _lastSample is one shared instance, reused for every sample.
                                // Each subscriber gets the same object, and it is overwritten by
                                // the next sample. A subscriber that keeps it must copy the values
                                // it needs.
                                _lastSample.Measurement.Channel = (short)channel;
                                // Time is the host clock when the event is handled, as a Windows
                                // file time (100 ns ticks since 1601). It is not the device
                                // timestamp, which is kept only as text in _lastPMTimeStamp.
                                _lastSample.Measurement.Time = DateTime.Now.ToFileTime();
                                _lastSample.Measurement.Value = Double.Parse(valuesData[i].ToString());

                                switch (mode)
                                {
                                    case PMMeasurementMode.Energy:
                                    {
                                        _lastSample.Measurement.Units = "J";
                                        break;
                                    }
                                    case PMMeasurementMode.Average:
                                    {
                                        _lastSample.Measurement.Units = "W";
                                        break;
                                    }
                                    default:
                                    {
                                        // This throw is caught by the outer catch of this handler,
                                        // so a mode other than Energy or Average silently discards
                                        // the rest of the batch. Subscribers are not told.
                                        throw new InvalidOperationException(
                                            $"Unknown measurement mode returned: {mode.ToString()}");
                                    }
                                }


                                // Subscribers are called inside the loop, once per scalar sample.
                                // A batch of N scalar values produces N notifications, all passing
                                // the same buffer object.
                                _measure_callbacks.CallAll((cb) => 
                                {
                                    cb.MeasureArrived(_lastSample);
                                });
  
                                break;
                            }

                            case PMMeasurementType.MeasurementTypeEnergy:
                            {
                                Energy = (statSampleStatus == PMSampleStatus.PMSampleStatusOK)
                                    ? valuesData[i].ToString()
                                    : DecodeStatusMessage(statusData[i]);
                                break;
                            }

                            case PMMeasurementType.MeasurementTypePRF:
                            {
                                PRF = (statSampleStatus == PMSampleStatus.PMSampleStatusOK)
                                    ? valuesData[i].ToString()
                                    : DecodeStatusMessage(statusData[i]);
                                break;
                            }
                            case PMMeasurementType.MeasurementTypeWavelenght:
                            {
                                // A wavelength sample is taken as a value on both OK and Warning
                                // status. Energy and PRF take a value only on OK; otherwise they
                                // keep the decoded status text.
                                Wavelength = (statSampleStatus == PMSampleStatus.PMSampleStatusOK ||
                                            statSampleStatus == PMSampleStatus.PMSampleStatusWarning)
                                    ? valuesData[i].ToString()
                                    : DecodeStatusMessage(statusData[i]);
                                break;
                            }
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception) 
            {
                // do nothing
            }
        }

        /// <summary>
        /// Any PlugAndPlay notification from the COM object is passed on to unplug subscribers as
        /// an unplug, with this wrapper as the argument. Exceptions thrown by subscribers are
        /// swallowed so they cannot reach the COM event source.
        /// </summary>
        private void _ComLMObject_PlugAndPlay()
        {
            try
            {
                _unplug_callbacks.CallAll((cb) =>
                {
                    cb.UnplugArrived(this);
                });
            }
            catch (Exception)
            {
                // do nothing
            }
        }

        /// <summary>
        /// Decode the digits with the status message
        /// </summary>

        private string DecodeStatusMessage(int code)
        {
            // Codes are full status words, computed as upper half * 65536 + lower half. Values
            // 0x0000 to 0x0009 have an upper half of zero. 0x0003 * 65536 + 2 = 196610 maps to
            // "SizeWarning". Any word not listed gives "Unknown Error" rather than an exception.
            switch (code)
            {
                case 0x0000: return "OK";
                case 0x0001: return "OverRange";
                case 0x0002: return "Saturated";
                case 0x0003: return "MissingPulse";
                case 0x0004: return "ResetStateInEnergyMeasurement";
                case 0x0005: return "Waiting";
                case 0x0006: return "Summing";
                case 0x0007: return "Timeout";
                case 0x0008: return "PeakOver";
                case 0x0009: return "EnergyOver";
                    
                case 0x0001 * 65536 + 0: return "XPositionOK";
                case 0x0001 * 65536 + 1: return "XPositionError";
                case 0x0002 * 65536 + 0: return "YPositionOK";
                case 0x0002 * 65536 + 1: return "YPositionError";
                case 0x0003 * 65536 + 0: return "SizeOk";
                case 0x0003 * 65536 + 1: return "SizeError";
                case 0x0003 * 65536 + 2: return "SizeWarning";
                    
                default: return "Unknown Error";
            }
        }

        /// <summary>
        /// Interface Member. Assign callbacks to events
        /// </summary>
        /// <param name="callback">(IServerChange) Any class that implements IMeasureArrived or IUnplugArrived Interface</param>
        public bool AddCallback(IServerChange callback) 
        {
            // Cehk if real type is IMeasureArrived
            if (callback is IMeasureArrived)
            {
                // The measure type is checked first. An object that implements both
                // IMeasureArrived and IUnplugArrived is registered only for measurements and never
                // gets unplug notices.
                lock (_measure_callbacks)
                {
                    return _measure_callbacks.AddCallback(callback as IMeasureArrived);
                }
            }
            else if (callback is IUnplugArrived)
            {
                lock (_unplug_callbacks)
                {
                    return _unplug_callbacks.AddCallback(callback as IUnplugArrived);
                }
            }

            // A callback that implements neither interface is rejected with false instead of
            // throwing.
            return false;
        }

        /// <summary>
        /// Interface Member. Remove callbacks
        /// </summary>
        /// <param name="callback">(IServerChange)Any class that implements IMeasureArrived or IUnplugArrived Interface</param>
        public bool RemoveCallback(IServerChange callback) 
        {
            // Check if real type is IMeasureArrived
            if (callback is IMeasureArrived)
            {
                lock (_measure_callbacks)
                {
                    // The same precedence as AddCallback applies, so removal finds an object in
                    // the collection it was added to.
                    return _measure_callbacks.RemoveCallback(callback as IMeasureArrived);
                }
            }
            else if (callback is IUnplugArrived)
            {
                lock (_unplug_callbacks)
                {
                    return _unplug_callbacks.RemoveCallback(callback as IUnplugArrived);
                }
            }

            return false;
        }

        /// <summary>
        /// Interface Member. Boost new callback client with latest Device state
        /// </summary>
        /// <param name="callback">(IServerChange)Any class that implements IMeasureArrived or IUnplugArrived Interface</param>
        public void EventRefresh(IServerChange callback) 
        {
            // Check if real type is IMeasureArrived

            if (callback is IMeasureArrived)
            {
                (callback as IMeasureArrived).MeasureArrived(_lastSample);
            }
        }

        /// <summary>
        /// Get the driver version for the MivelinLM.COM API returned by the DLL
        /// </summary>
        /// <param name="Info">The driver version information to be returned</param>
        /// <returns>Any API error code that was generated</returns>
        public PMReturnType GetDriverVersion(out string Info) 
        {
            // Out values are set before the call, so a caller that ignores a non-OK result still
            // reads a defined empty value.
            Info = "";

            try 
            {
                // Every COM call on this instance is serialized on this lock, so calls from
                // different threads never overlap on the shared COM object.
                lock (this) 
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetDriverVersion(out Info);
                }
            }
            catch (Exception e) 
            {
                return handleException(e, "GetDriverVersion");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Get the verision number of the MivelinLM.COM API
        /// </summary>
        /// <param name="Version">The version number of the MivelinLM.COM API to be returned </param>
        /// <returns>Any API error code that was generated</returns>
        public PMReturnType GetVersion(out int Version) 
        {
            Version = 0;

            try 
            {
                lock (this) 
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetVersion(out Version);
                }
            }
            catch (Exception e) 
            {
                return handleException(e, "GetVersion");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        ///  Retrieves the device handle
        /// </summary>
        public int DeviceHandle
        {
            get
            { return _deviceHandle; }
        }

        /// <summary>
        /// Checks if a device is open. A device must be open in order to use the
        /// device functions such as Read(), Write() etc. 
        /// </summary>
        public bool DeviceIsOpen()
        {
            lock (this) 
            {
                // The open state depends only on the cached handle. A device that was unplugged
                // without CloseDevice still reports as open here.
                return DeviceHandle != 0;
            }
        }
        /// <summary>
        /// Performs a scan of all the connected USB devices and lists them by their serial numbers
        /// </summary>
        /// <param name="SerialNumbers">Vector containing all serial numbers of connected devices</param>
         /// <returns>Any API error code that was generated</returns>
        public PMReturnType ScanUSB(out object SerialNumbers) 
        {
            SerialNumbers = null;
            try 
            {
                lock (this) 
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).ScanUSB(out SerialNumbers);
                }
            }
            catch (Exception e) 
            {
                return handleException(e, "ScanUSB");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Opens a USB connected device
        /// </summary>
        public PMReturnType OpenUSBDevice(string SerialNumber)
        {
            // Each instance holds one device handle, so opening a new device first closes the
            // previous one. The result of that close is ignored, and the open is attempted anyway.
            if (DeviceIsOpen())
            {
                CloseDevice();

            }
            try
            {
                lock (this)
                {

                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).OpenUSBDevice(SerialNumber, out _deviceHandle);

                }
            }
            catch (Exception e)
            {
                return handleException(e, "OpenUSBDevice");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Close the opened provided device and releases the Mivelin COM Object
        /// </summary>
        public PMReturnType CloseDevice() 
        {
            try 
            {
                lock (this) 
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).Close(DeviceHandle);
                    // The handle is cleared only after Close returns normally. If Close throws,
                    // the old handle stays and DeviceIsOpen still reports true.
                    _deviceHandle = 0;

                }
            }
            catch (Exception e) 
            {  
                return handleException(e, "CloseDevice");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Get general information about a device
        /// </summary>
        /// <param name="DeviceName">The device name</param>
        /// <param name="ROMVersion">The device software version</param>
        /// <param name="SerialNumber">The device serial number</param>
         /// <returns>Any API error code that was generated</returns>
        public PMReturnType GetDeviceInfo(out string DeviceName, out string ROMVersion, out string SerialNumber) 
        {
            DeviceName = "";
            ROMVersion = "";
            SerialNumber = "";
            try 
            {
                lock (this) 
                {
                   ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetDeviceInfo(
                        DeviceHandle,   //Device Handle
                        out DeviceName, //Device Name
                        out ROMVersion, //Rom version
                        out SerialNumber);  //Serial number
                }
            }
            catch (Exception e) 
            {
                return handleException(e,"GetDeviceInfo");
            }

            return PMReturnType.PM_OK;
        }

        public PMReturnType GetSensorInfo(int Channel, out string SerialNumber, out string HeadType, out string HeadName) 
        {
            SerialNumber = "";
            HeadType = "";
            HeadName = "";

            try 
            {
                lock (this) 
                {
                   ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetSensorInfo(
                        DeviceHandle,       //Device Handle
                        Channel,            //Channel number [1-4]
                        out SerialNumber,   //Sensor Serial number
                        out HeadType,       //Sensor Type
                        out HeadName);      //Sensor model                    
                }
            }
            catch (Exception e) 
            {
                return handleException(e,"GetSensorInfo");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Performs a WiSP scan of the settings Bluetooth wireless streaming devices
        /// </summary>
        /// <param name="SerialNumbers">Vector containing all serial numbers of paired devices</param>
        public PMReturnType ScanWireless(out object SerialNumbers)
        {
            // Unlike ScanUSB, which preloads null, this preloads an empty string. On failure,
            // callers may get either type in the object out value.
            SerialNumbers = "";
            try
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).ScanWireless(out SerialNumbers);
                }
            }
            catch (Exception e)
            {
                return handleException(e, "ScanWireless");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Get list of all paired devices
        /// </summary>
        public PMReturnType GetKnownWirelessDevices(out object SerialNumbers)
        {
            // On failure the out value is an empty string, not an array. Callers should check the
            // return code before casting.
            SerialNumbers = "";
            try
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetKnownWirelessDevices(out SerialNumbers);
                }
            }
            catch (Exception e)
            {
                return handleException(e,"GetKnownWirelessDevices");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Opens a wireless device
        /// </summary>
        public PMReturnType OpenWirelessDevice(string SerialNumber)
        {
            // This follows the same single-handle rule as OpenUSBDevice: any open device, USB or
            // wireless, is closed first.
            if (DeviceIsOpen())
            {
                CloseDevice();

            }

            try
            {
                lock (this)
                {
                   ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).OpenWirelessDevice(SerialNumber, out _deviceHandle);

                }
            }
            catch (Exception e)
            {
                return handleException(e,"OpenWirelessDevice");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Closes all devices
        /// </summary>
        public PMReturnType CloseAll()
        {
            try
            {
                lock (this)
                {
                   ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).CloseAll();

                }
            }
            catch (Exception e)
            {
                return handleException(e,"CloseAll");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Resets all devices
        /// </summary>
        public PMReturnType ResetAllDevices() 
        {
            try 
            {
                lock (this) 
                {
                   ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).ResetAllDevices();

                }
            }
            catch (Exception e) 
            {
                return handleException(e,"ResetAllDevices");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Resets the currently open device.
        /// This function is rarely needed, but will restore the device to default settings.
        /// </summary>
        public PMReturnType ResetDevice()
        {
            try
            {
                lock (this)
                {
                   ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).ResetDevice(DeviceHandle);
                }
            }
            catch (Exception e)
            {
                return handleException(e, "ResetDevice");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Starts the streaming of sampled data from the sensor. 
        /// Samples are streamed until StopStream() or StopAllStreams()
        /// is called. 
        /// Before calling this function, GoLMMeasurement::AddWavelength, 
        /// GoLMMeasurement::ConfigureStreamMode should be set.
        /// To retrive the data from the stream the function 
        /// GoLMMeasurement::DataReady or GoLMMeasurement::GetData 
        /// should be used.
        /// StartStream() must be called after the device is opened and the conditions are set. If the 
        /// streaming mode is set to continuous or
        /// burst (NSamples set to 0) stopping the streams must be done by calling GoLMMeasurement::StopStream.
        /// If burst mode is used and NSamples is
        /// bigger then 0 then stopping the streams should be done by a call to 
        /// GoLMMeasurement::StopStream either.
        /// This method is similar to GoLMMeasurement::StartStreamEx but this method initializes burst 
        /// mode to default conditions.
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        public PMReturnType StartStream(int Channel) 
        {
            try 
            {
                lock (this) 
                {
                   ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).StartStream(DeviceHandle, Channel);

                }
            }
            catch (Exception e) 
            {
                return handleException(e,"StartStream");
            }
            // The 15 ms pause runs only after a successful start and outside the lock, so other
            // threads can use the object during it. It is skipped when StartStream fails.
            System.Threading.Thread.Sleep(15);
           
            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Stop all started sampling streams.
        /// By calling this method all streams that are generated by calling 
        /// GoLMMeasurement::StartStream will be terminated.
        /// </summary>
        public PMReturnType StopAllStreams() 
        {
            try 
            {
                lock (this) 
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).StopAllStreams();

                }
            }
            catch (Exception e) 
            {
                return handleException(e,"StopAllStreams");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Stop a started sampling stream.
        /// By calling this method the stream that was generated by calling 
        /// 'StartStream() or StartStreamEx()'
        /// will be terminated.
        /// </summary>
         /// <param name="Channel">Channel Number</param>
        public PMReturnType StopStream(int Channel) 
        {
            try 
            {
                lock (this) 
                {
                   ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).StopStream(DeviceHandle, Channel);
                }
            }
            catch (Exception e) 
            {
                return handleException(e,"StopStream");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Sets a wavelength setting for the device. 
        /// A wavelength setting must be set in order to perform realtime sampling.
        /// Different devices provide different wavelength capabilities. The wavelength 
        /// setting injects information into the filters that is applied
        /// by the device to correct for the wavelength of the measured beam. In general, the wavelength 
        /// information should be injected before performing the
        /// streaming mode configuration. To check the available wavelengths use the function : 
        /// GoLMMeasurement::GetWavelengths.
        /// The wavelength value can be changed by calling GoLMMeasurement::ModifyWavelength. 
        /// If the device doesn't include a wavelength then use GoLMMeasurement::GetWavelengthsExtra to find 
        /// the computed wavelength index.
        /// </summary>
         /// <param name="Channel">Channel Number</param>
         /// <param name="Wavelength">Wavelength value in nanometers</param>
        public PMReturnType AddWavelength(int Channel, int Wavelength)
        {
            try
            {
                lock (this)
                {
                   ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).AddWavelength(
                        DeviceHandle,       // Device Handle
                        Channel,            // Channel number
                        Wavelength);        // Wavelength number, context sensitive settings found by GetWavelengths()
                }
            }
            catch (Exception e)
            {
                return handleException(e, "AddWavelength");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Sets the streaming mode. 
        /// The setting will take place immediately. 
        /// If you want to perform various settings before the streaming is 
        /// doing so call GoLMMeasurement::StartStreamEx and GoLMMeasurement::StopStream.
        /// Call ConfigureStreamMode before StartStream().
        /// </summary>
         /// <param name="Channel">Channel Number</param>
         /// <param name="Mode">0 = Continuous, 2 = Burst</param>
         /// <param name="NValue">NValue is set to 0 by default</param>  
        public PMReturnType ConfigureStreamMode(int Channel, int Mode, int NValue)
        {
            try
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).ConfigureStreamMode(DeviceHandle, Channel, Mode, NValue);
                }
            }
            catch (Exception e)
            {
                return handleException(e, "ConfigureStreamMode");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Both calls go to the same channel, so a failed second call can leave the channel in
        /// continuous mode.
        /// </summary>
        public PMReturnType EnableImmediateMode(int Channel)
        {
            //Temporarily we're asuming the same configuration will give us immediate mode
            PMReturnType rt = ConfigureStreamMode(Channel, 0, 0); //Setting 0 (Continuous mode)
            if (rt == PMReturnType.PM_OK)
            {
                // Mode 2 with NValue 1 is the burst configuration this method relies on. Both
                // values go to the device unchanged.
                return ConfigureStreamMode(Channel, 2, 1); //Setting 2 (Burst mode) with 1 ignored sample
            }

            return rt;
        }

        /// <summary>
        /// Deletes a wavelength setting from the list of available methods. 
        /// The wavelength value can be changed by calling GoLMMeasurement::ModifyWavelength.
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Index from a call to GetWavelengths</param>
        public PMReturnType DeleteWavelength(int Channel, int Index)
        {
            try 
            {
                lock (this) 
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).DeleteWavelength(DeviceHandle, Channel, Index);
                }
            }
            catch (Exception e) 
            {
                return handleException(e, "DeleteWavelength");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Gets sampled data from the device buffer. 
        /// Data must be sampled and stored by calling GoLMMeasurement::StartStream. 
        /// Before getting data from the device you must check if the data 
        /// buffer is full and what is the data length, use
        /// GoLMMeasurement::DataReady.
        /// </summary>
         /// <param name="Channel">Channel Number</param>
        /// <param name="ArrayValue">Vector with measurement data</param>
        /// <param name="ArrayTimestamp">Vector with measurement timestamps</param>
        /// <param name="ArrayStatus">Vector with status</param>
        public PMReturnType GetData(int Channel, out object ArrayValue, out object ArrayTimestamp, out object ArrayStatus)
        {
            ArrayValue = null;
            ArrayTimestamp = null;
            ArrayStatus = null;
            try 
            {
                lock (this) 
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetData(DeviceHandle, Channel, out ArrayValue, out ArrayTimestamp, out ArrayStatus);
                }
            }
            catch (Exception e) 
            {
                return handleException(e,"GetData");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Retrieves the list of available diffuser settings and the current selection (for PyroPC with diffuser only)
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Current selection index</param>
        /// <param name="Options">Vector with available settings</param>
        public PMReturnType GetDiffuser(int Channel, out int Index, out object Options)
        {
            Index = 0;
            Options = null;
            try
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetDiffuser(DeviceHandle, Channel, out Index, out Options);
                }
            }
            catch (Exception e)
            {
                return handleException(e,"GetDiffuser");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// This only translates a code into text through the COM object. It does not look at the
        /// device handle.
        /// </summary>
        public PMReturnType GetErrorFromCode(int ErrorCode, out string ErrorString)
        {
            ErrorString = "";
            try
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetErrorFromCode(ErrorCode, out ErrorString);
                }
            }
            catch (Exception e)
            {
                return handleException(e,"GetErrorFromCode");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Get the possible external trigger modes
        /// </summary>
        /// <param name="Index">Current selection index</param>
        /// <param name="Options">Vector with available settings</param>
        public PMReturnType GetExtTrigModes(out int Index, out object Options)
        {
            Index = 0;
            Options = null;
            try
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetExtTrigModes(DeviceHandle, out Index, out Options);
                }
            }
            catch (Exception e)
            {
                return handleException(e,"GetExtTrigModes");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Get the external triger setting
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Current selection index</param>
        /// <param name="Options">Vector with available settings</param>
        public PMReturnType GetExtTrigOnOff(int Channel, out int Index, out object Options)
        {
            Index = 0;
            Options = null;
            try
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetExtTrigOnOff(DeviceHandle, Channel, out Index, out Options);
                }
            }
            catch (Exception e)
            {
                return handleException(e,"GetExtTrigOnOff");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Get the current measurement window time
        /// </summary>
        /// <param name="ExtTrigWindow">Value in milliseconds</param>
        public PMReturnType GetExtTrigWindowTime(out int ExtTrigWindow)
        {
            ExtTrigWindow = 0;
            try {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetExtTrigWindowTime(DeviceHandle, out ExtTrigWindow);
                }
            }
            catch (Exception e)
            {
                return handleException(e,"GetExtTrigWindowTime");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Get the current filter setting 
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Current selection index</param>
        /// <param name="Options">Vector with available settings</param>
        public PMReturnType GetFilter(int Channel, out int Index, out object Options)
        {
            Index = 0;
            Options = null;
            try
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetFilter(DeviceHandle, Channel, out Index, out Options);
                }
            }
            catch (Exception e)
            {
                return handleException(e, "GetFilter");
            }

            return PMReturnType.PM_OK;
        }

         /// <summary>
        /// Gets the list of available 'measurement mode' settings and the current selection
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Current selection index</param>
        /// <param name="Options">Vector with available settings</param>
        public PMReturnType GetMeasurementMode(int Channel, out int Index, out object Options)
        {
            Index = 0;
            Options = null;
            try
            {
                lock (this)
                {
                   ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetMeasurementMode(
                        DeviceHandle,   // Device Handle
                        Channel,        // Channel Number
                        out Index,      // Current Selection Index
                        out Options);   // A vector of available settings
                }
            }
            catch (Exception e)
            {
                return handleException(e, "GetMeasurementMode");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// The returned code is that of GetMeasurementMode. PM_OK means the query succeeded, even
        /// though the option text may not have been recognized.
        /// </summary>
        public PMReturnType GetCurrentMeasurementMode(int Channel, out PMMeasurementMode mode)
        {
            int currentModeIndex = 0;
            object modeOptions = null;
            PMReturnType rt;

            // Average is the fallback mode. It is the value the out parameter has when the query
            // fails, and when the current option is anything other than "Energy".
            mode = PMMeasurementMode.Average;
            
            // The lock here is re-entrant with the lock inside GetMeasurementMode, so taking it
            // twice on the same thread does not block.
            lock(this)
            {
                rt = GetMeasurementMode(Channel, out currentModeIndex, out modeOptions);
            }
            if(rt == PMReturnType.PM_OK)
            {
                // This assumes Options comes back as an object array and the current index lies
                // inside it. A wrong type or index throws here, outside any try block, and the
                // exception reaches the caller. In DataReady that exception is swallowed.
                object[] modeOptionArray = (object[])modeOptions;
                string modeOption = modeOptionArray[currentModeIndex].ToString();
                // The comparison is exact and case-sensitive. Any other option text, including a
                // differently spelled energy option, is reported as Average, and its samples get
                // units of W.
                if(modeOption == "Energy")
                {
                    mode = PMMeasurementMode.Energy;
                } else
                {
                    mode = PMMeasurementMode.Average;
                }
            }

            return rt;
        }

        /// <summary>
        /// Gets the list of available 'pulse length' settings and the current selection
        /// For some devices using this function will initialize a capturing sequence 
        /// of the pulses available from the detector. 
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Current selection index</param>
        /// <param name="Options">Vector with available settings</param>
        public PMReturnType GetPulseLengths(int Channel, out int Index, out object Options)
        {
            Index = 0;
            Options = null;
            try 
            {
                lock (this) 
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetPulseLengths(DeviceHandle, Channel, out Index, out Options);

                }
            }
            catch (Exception e) 
            {
                return handleException(e,"GetPulseLengths");
            }

            return PMReturnType.PM_OK;
        }

      
         /// <summary>
        /// Gets the list of available 'ranges' settings and the current selection 
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Current selection index</param>
        /// <param name="Options">Vector with available settings</param>
        public PMReturnType GetRanges(int Channel, out int Index, out object Options)
        {
            Index = 0;
            Options = null;
            try 
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetRanges(DeviceHandle, Channel, out Index, out Options);
                }
            }
            catch (Exception e) 
            {
                return handleException(e,"GetRanges");
            }

            return PMReturnType.PM_OK;
        }
   
        /// <summary>
        /// Gets the list of available 'threshold' settings and the current selection 
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Current selection index</param>
        /// <param name="Options">Vector with available settings</param>
        public PMReturnType GetThreshold(int Channel, out int Index, out object Options)
        {
            Index = 0;
            Options = null;
            try
            {
                lock (this)
                {
                     ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetThreshold(DeviceHandle, Channel, out Index, out Options);
                }
            }
            catch (Exception e)
            {
                return handleException(e,"GetThreshold");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Retrieves the current 'wavelength' settings of the Sensor
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Current selection index</param>
        /// <param name="Options">Vector with available settings</param>
        public PMReturnType GetWavelengths(int Channel, out int Index, out object Options)
        {
            Index = 0;
            Options = null;
            try
            {
                lock (this)
                {
                   ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetWavelengths(DeviceHandle, Channel, out Index, out Options);
                }
            }
            catch (Exception e)
            {
                return handleException(e,"GetWavelengths");
            }

            return PMReturnType.PM_OK;
        }

       /// <summary>
       /// These stay 0 until GetWavelengthsExtra succeeds at least once.
       /// </summary>
       public int MaxWavelength { get; private set; }

        public int MinWavelength { get; private set; }

        /// <summary>
        /// Check if the device can be modified to different wavelengths. 
        /// this method can be used to determine if the device has a variable wavelength range.
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Modifiable">Boolean, TRUE if modifiable, FALSE if not</param>
        /// <param name="minWavelength">The minimal supported wavelength in nanometers. Only valid if Modifiable is TRUE</param>
        /// <param name="maxWavelength">The maximal supported wavelength in nanometers. Only valid if Modifiable is TRUE</param>
        public PMReturnType GetWavelengthsExtra(int Channel, out bool Modifiable, out int minWavelength, out int maxWavelength)
        {
            Modifiable = false;
            minWavelength = 0;
            maxWavelength = 0;
            try
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).GetWavelengthsExtra(DeviceHandle, Channel, out Modifiable, out minWavelength, out maxWavelength);
                }

                // The cached range is updated only when the COM call succeeds. After a failure,
                // MinWavelength and MaxWavelength keep the values from the previous successful
                // call, or 0.
                MinWavelength = minWavelength;
                MaxWavelength = maxWavelength;
            }
            catch (Exception e)
            {
                return handleException(e,"GetWavelengthsExtra");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Checks if a Thermal sensor is attached to a specific connector. To be used 
        ///  with RM series only (not PD-300 series).
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Exists">Returns 1 if a sensor is connected, 0 otherwise</param>
        public PMReturnType HasSensor(int Channel, out bool Exists)
        {
            Exists = false;
            try 
            {
                lock (this) 
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).IsSensorExists(DeviceHandle, Channel, out Exists);
                }
            }
            catch (Exception e) 
            {
                return handleException(e,"HasSensor");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Modifies a wavelength setting for the device. 
        /// A wavelength setting must be set in order to perform realtime sampling.
        /// Different devices provide different wavelength capabilities. The wavelength 
        /// setting injects information into the filters that is applied
        /// by the device to correct for the wavelength of the measured beam. 
        /// In general, the wavelength information should be injected before 
        /// performing the streaming mode configuration. To check the available 
        /// wavelengths use the function: GoLMMeasurement::GetWavelengths.
        /// If the device doesn't include a wavelength then use methods 
        /// GoLMMeasurement::GetWavelengthsExtra to find the computed
        /// wavelength index and GoLMMeasurement::ModifyWavelength to set the 
        /// selected Wavelength
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Wavelength index to be updated (1 to max returned by GetWavelengthsExtra)</param>
        /// <param name="Wavelength">Wavelength value in nanometers. Must be in range of returned values min and max from GetWavelengthsExtra</param>
        public PMReturnType ModifyWavelength(int Channel, int Index, int Wavelength)
        {
            try 
            {
                lock (this) 
                {
                   ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).ModifyWavelength(DeviceHandle, Channel, Index, Wavelength);
                }
            }
            catch (Exception e) 
            {
                return handleException(e,"ModifyWavelength");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Use this method for issuing special adjustment commands not supported 
        /// by other methods. Please contact your vendor for more detailed instructions.
        /// The methods Read() and Write() must be paired with the proper 
        /// response. Otherwise they will result in a time-out. 
        /// Calling Read() without a command and pairing Write() will generate a
        /// time-out too. See here to read more about possible 
        /// commands in the PowerMeter Protocol document located in the PowerMeter installation folder.
        /// </summary>
        /// <param name="reply">The reply message from the device</param>
        public PMReturnType Read(out string reply) 
        {
            reply = "";
            try 
            {
                lock (this) 
                {
                   ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).Read(DeviceHandle, out reply);
                }
            }
            catch (Exception e) 
            {
                return handleException(e,"Read");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Saves the current settings into the device non volatile memory.
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        public PMReturnType SaveSettings(int Channel) 
        {
            try 
            {
                lock (this) 
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).SaveSettings(DeviceHandle, Channel);
                }
            }
            catch (Exception e) 
            {
                return handleException(e,"SaveSettings");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Updates the device with new diffuser setting
        /// If diffuser is not applicable, this function will fail.
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Index from a call to GetDiffuser</param>
        public PMReturnType SetDiffuser(int Channel, int Index)
        {
            try
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).SetDiffuser(DeviceHandle, Channel, Index);
                }
            }
            catch (Exception e)
            {
                return handleException(e,"SetDiffuser");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Configures the device to use external trigger
        /// </summary>
        /// <param name="Index">Index from a call to GetExtTrigMode</param>
        public PMReturnType SetExtTrigMode(int Index)
        {
            try
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).SetExtTrigMode(DeviceHandle, Index);
                }
            }
            catch (Exception e)
            {
                return handleException(e,"SetExtTrigMode");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Configures the device to use external trigger
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Index from a call to GetExtTrigOnOff</param>
        public PMReturnType SetExtTrigOnOff(int Channel, int Index)
        {
            try
            {
                lock (this)
                {
                  ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).SetExtTrigOnOff(DeviceHandle, Channel, Index);
                }
            }
            catch (Exception e)
            {
                return handleException(e,"SetExtTrigOnOff");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// The window time goes to the device unchanged; GetExtTrigWindowTime reports it in
        /// milliseconds.
        /// </summary>
        public PMReturnType SetExtTrigWindowTime(int ExtTrigWindowTime)
        {
            try
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).SetExtTrigWindowTime(DeviceHandle, ExtTrigWindowTime);
                }
            }
            catch (Exception e)
            {
                return handleException(e,"SetExtTrigWindowTime");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Updates the device with new filter setting
        /// If filter is not applicable, this function will fail.
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Index from a call to GetFilter</param>
        public PMReturnType SetFilter(int Channel, int Index) 
        {
            try 
            {
                lock (this)
                {
                   ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).SetFilter(
                        DeviceHandle,   // Device Handle
                        Channel,        // device channel
                        Index);         // index to be set Call GetFilter for possible values
                }
            }
            catch (Exception e)
            {
                return handleException(e, "SetFilter");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Updates the device with new 'measurement mode' setting
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Index from a call to GetMeasurementMode</param>
        public PMReturnType SetMeasurementMode(int Channel, int Index)
        {
            try
            {
                lock (this)
                {
                   ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).SetMeasurementMode(
                        DeviceHandle,// The handle from OpenDevice.
                        Channel,// The action channel.
                        Index);// The index of the mode (zero-base).
                }
            }
            catch (Exception e)
            {
                return handleException(e, "SetMeasurementMode");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Update the device with new pulse length settings
        /// If the pulse length is not applicable, this function will fail.
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Index from a call to GetPulseLengths</param>
        public PMReturnType SetPulseLength(int Channel, int Index) 
        {
            try 
            {
                lock (this) 
                {
                   ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).SetPulseLength(DeviceHandle, Channel, Index);
                }
            }
            catch (Exception e) 
            {
                return handleException(e,"SetPulseLength");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// Update the device with a new range setting
        /// If the range settings is not applicable, this function will fail.
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Index from a call to GetRanges</param>
        public PMReturnType SetRange(int Channel, int Index)
        {
            try
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).SetRange(DeviceHandle, Channel, Index);
                }
            }
            catch (Exception e)
            {
                return handleException(e,"SetRange");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Update the device with new threshold settings
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Index from a call to GetThreshold</param>
        public PMReturnType SetThreshold(int Channel, int Index) 
        {
            try 
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).SetThreshold(DeviceHandle, Channel, Index);
                }
            }
            catch (Exception e) 
            {
                return handleException(e,"SetThreshold");
            }

            return PMReturnType.PM_OK;
        }
        /// <summary>
        /// Sets a wavelength setting for the device. 
        /// A wavelength setting must be set in order to perform realtime sampling.
        /// Different devices provide different wavelength capabilities. The wavelength 
        /// setting injects information into the filters that is applied
        /// by the device to correct for the wavelength of the measured beam. 
        /// In general, the wavelength information should be injected before
        /// performing the streaming mode configuration. To check the available wavelengths use the function : 
        /// GoLMMeasurement::GetWavelengths.
        /// </summary>
        /// <param name="Channel">Channel Number</param>
        /// <param name="Index">Index from a call to GetWavelengths</param>
        public PMReturnType SetWavelength(int Channel, int Index)
        {
            try
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).SetWavelength(DeviceHandle, Channel, Index);
                }
            }
            catch (Exception e)
            {
                return handleException(e, "SetWavelength");
            }

            return PMReturnType.PM_OK;
        }
     
        /// <summary>
        /// Send generic commands to the device. Usefully for adjusting settings that are not 
        /// defined in the API or that were not defined by the client during the write of the code.
        /// Please contact Fenreria support for command and format information.
        /// </summary>
        /// <param name="Command">Command to send to device.  String includes command, comma, and any parameters needed seperated by commas</param>
        public PMReturnType Write(string Command)
        {
            try
            {
                lock (this)
                {
                    ((MivelinLMMeasurementLib.ICoLMMeasurement2)_ComLMObject).Write(DeviceHandle, Command);
                }
            }
            catch (Exception e) 
            {
                return handleException(e,"Write");
            }

            return PMReturnType.PM_OK;
        }

        /// <summary>
        /// COM failures arrive as COMException, and their HRESULT is turned into a PMReturnType so
        /// public methods can return a code instead of throwing. Any HRESULT not listed, and any
        /// non-COM exception, is rethrown. Every public method can therefore still throw.
        /// </summary>
        PMReturnType handleException(Exception e, string methodName)
        {
            // COM exception are our normal return so check for them and handle them appropriately
            if (e is System.Runtime.InteropServices.COMException)
            {
                switch ((e as System.Runtime.InteropServices.COMException).ErrorCode)
                {
                    // unchecked is needed because these HRESULTs are above int.MaxValue. ErrorCode
                    // is a signed int, so 0x80040200 compares as a negative number.
                    case unchecked((int)0x80004005): return PMReturnType.UNKNOWN_ERROR;
                    case unchecked((int)0x80040305): return PMReturnType.PM_ERROR_NULL_POINTER;
                    case unchecked((int)0x80040200): return PMReturnType.PM_ERROR_USB_DEVICE_NOT_FOUND;
                    case unchecked((int)0x80040304): return PMReturnType.PM_ERROR_SENSOR_EMPTY_EEPROM;
                    case unchecked((int)0x80040308): return PMReturnType.PM_ERROR_COM_ERROR;
                    case unchecked((int)0x80040202): return PMReturnType.PM_ERROR_ILLEGAL_HANDLE;
                    case unchecked((int)0x80040203): return PMReturnType.INVALID_HANDLE;
                    case unchecked((int)0x80040402): return PMReturnType.REQUIRED_FIRMWARE_VERSION;
                    case unchecked((int)0x80040501): return PMReturnType.VFW_E_NOT_CONNECTED;
                    case unchecked((int)0x80070057): return PMReturnType.PM_ERROR_INVALID_MODIFIER;
                    case unchecked((int)0x80040201): return PMReturnType.PM_ERROR_USB_DEVICE_NOT_READY;
                    case unchecked((int)0x80040300): return PMReturnType.PM_ERROR_SENSOR_SENSOR_NOT_ATTACHED;
                    case unchecked((int)0x80040301): return PMReturnType.PM_ERROR_SENSOR_CALIBRATION_LOAD;
                    case unchecked((int)0x80040302): return PMReturnType.PM_ERROR_SENSOR_SENSOR_NOT_FOUND;
                    case unchecked((int)0x80040303): return PMReturnType.PM_ERROR_SENSOR_SENSOR_NO_2_WAY_COMM;
                    case unchecked((int)0x80040306): return PMReturnType.PM_ERROR_SENSOR_BATTERY_DEAD;
                    case unchecked((int)0x80040405): return PMReturnType.NO_MORE_DATA;
                    case unchecked((int)0x80004001): return PMReturnType.E_NOTIMPL;
                    case unchecked((int)0x80040307): return PMReturnType.PM_ERROR_DATA_OVERFLOW;
                    case unchecked((int)0x80040403): return PMReturnType.INVALID_USB_PRODUCT_ID;
                    case unchecked((int)0x80040500): return PMReturnType.E_ACCESSDENIED;
                    case unchecked((int)0x80040404): return PMReturnType.UNSUPPORTED_DEVICE;
                    case unchecked((int)0x80040401): return PMReturnType.INCOMPATIBLE_FIRMWARE_VERSION;
                    case unchecked((int)0x80040400): return PMReturnType.INVALID_USB_DRIVER_VERSION;
                    // An unmapped HRESULT is rethrown to the caller rather than folded into
                    // UNKNOWN_ERROR. Only 0x80004005 maps to UNKNOWN_ERROR.
                    default: throw e;
                }
            }
            else
            {
                // Other script type errors are unknown so throw it again to the calling client
                throw e;
            }

            
        }

    }
}

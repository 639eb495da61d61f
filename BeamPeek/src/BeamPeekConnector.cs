/*
 * Links a BeamPeek device, its camera data source and its power meter as one unit, fetching every
 * collaborator from the trunk passed to the constructor. Connect runs the device, camera and power
 * meter steps in that order. Only when all three succeed does it record the device, start AutoX
 * and store the device offsets as result settings; otherwise Disconnect releases whatever parts
 * got linked. Routers report device ID changes, source selection changes, camera online status and
 * power meter changes, and any loss seen while a device is recorded logs an unexpected disconnect
 * and tears everything down. Disconnect shares the _disconnecting flag with the source change
 * handler.
 */
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.Common;
using static BeamPeek.Interfaces.Events;
using BeamPeek.Interfaces.Hardware;
using BeamPeekCommon.Routers;
using EvsaLix.Configuration;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using IDSInfo = Fenreria.Interfaces.DataSource.IDSInfo;

namespace BeamPeek
{
    /// <summary>
    /// Handles connecting to the BPDevice
    /// </summary>
    /// <seealso cref="BeamPeek.Interfaces.BeamPeek.IBeamPeekConnector" />
    public class BeamPeekConnector : IBeamPeekConnector
    {
        /// <summary>
        /// Listeners told whenever ConnectedDevice takes a new value; AddCallback and
        /// RemoveCallback cast to IConnectedDeviceChange before storing.
        /// </summary>
        ServerChangeCollection<IConnectedDeviceChange> _callbacks = new ServerChangeCollection<IConnectedDeviceChange>();

        /// <summary>
        /// The trunk given to the constructor; it supplies every collaborator except DEVICE, which
        /// comes from HARDWARE_TRUNK, and it is also asked for AUTOX during each connect.
        /// </summary>
        private ISupportGetInterfaceX _dsTrunk;
        private ISupportGetInterfaceX _resultEngine;
        private ISupportGetInterfaceX _hardwareTrunk;
        private ISourceSelectConnect _coreSSC;
        private IDataSourceFinder _dsFinder;

        /// <summary>
        /// Hardware handle whose Camera and PowerMeter strings are matched against data source and
        /// power meter serial numbers.
        /// </summary>
        private IBPDevice _bPDevice;
        /// <summary>
        /// Backing field for ConnectedDevice; null means no device is recorded, and every loss
        /// handler returns early in that case.
        /// </summary>
        private IBPInfo _connectedDevice;
        private IErrorLog _errorLog;

        /// <summary>
        /// Made once and attached to the raw data source on each connect, then detached on
        /// disconnect, so the same instance is added and removed.
        /// </summary>
        private RawDataSourceRouter _dataSourceRouter;
        private PowerMeterChangeRouter _pmRouter;
        /// <summary>
        /// True only while Disconnect runs; SSCDataSourceChange reads it so the deselection made
        /// there is not reported as a loss.
        /// </summary>
        private bool _disconnecting;

        /// <summary>
        /// Initializes a new instance of the <see cref="BeamPeekConnector"/> class.
        /// </summary>
        /// <param name="dsTrunk">The ds trunk.</param>
        /// <exception cref="System.ArgumentNullException">dsTrunk</exception>
        /// <exception cref="System.InvalidOperationException">
        /// Select connect was unable to get RESULT_ENGINE
        /// or
        /// BeamPeekConnector cannot locate ISourceSelectConnect
        /// or
        /// BeamPeekConnector cannot locate IDataSourceFinder
        /// or
        /// BeamPeekConnector cannot locate HARDWARE_TRUNK
        /// or
        /// BeamPeekConnector cannot locate DEVICE
        /// or
        /// BeamPeekConnector cannot locate ERROR_LOG
        /// or
        /// BeamPeekConnector is unable to add callback to IBPDevice
        /// or
        /// BeamPeekConnector is unable to add callback to ISourceSelectConnect
        /// </exception>
        public BeamPeekConnector(ISupportGetInterfaceX dsTrunk)
        {
            // Each lookup throws when its interface is missing, so a built instance never holds a
            // null collaborator; HARDWARE_TRUNK must be fetched before DEVICE, which is looked up
            // inside it.
            _dsTrunk = dsTrunk ?? throw new ArgumentNullException(nameof(dsTrunk));
            _resultEngine = _dsTrunk.GetInterfaceX("RESULT_ENGINE") as ISupportGetInterfaceX ?? throw new InvalidOperationException("Select connect was unable to get RESULT_ENGINE");
            _coreSSC = _dsTrunk.GetInterfaceX("SOURCE_SELECT_CONNECT") as ISourceSelectConnect ?? throw new InvalidOperationException("BeamPeekConnector cannot locate ISourceSelectConnect");
            _dsFinder = dsTrunk.GetInterfaceX(DataSourceInterfaces.DS_FINDER.ToString()) as IDataSourceFinder ?? throw new InvalidOperationException("BeamPeekConnector cannot locate IDataSourceFinder");
            _hardwareTrunk = dsTrunk.GetInterfaceX("HARDWARE_TRUNK") as ISupportGetInterfaceX ?? throw new InvalidOperationException("BeamPeekConnector cannot locate HARDWARE_TRUNK");
            _bPDevice = _hardwareTrunk.GetInterfaceX("DEVICE") as IBPDevice ?? throw new InvalidOperationException("BeamPeekConnector cannot locate DEVICE");
            _errorLog = _dsTrunk.GetInterfaceX("ERROR_LOG") as IErrorLog ?? throw new InvalidOperationException("BeamPeekConnector cannot locate ERROR_LOG");

            // Forwards device ID changes, so ConnectedDevice follows the device's CurrentDevice
            // even when it changes outside Connect.
            var deviceRouter = new DeviceRouter();
            deviceRouter.IdChange += OnDeviceIDChange;
            if (!_bPDevice.AddCallback(deviceRouter))
                throw new InvalidOperationException("BeamPeekConnector is unable to add callback to IBPDevice");

            // Both a finished and a failed source change go to one handler, which checks only
            // whether the current selection still matches the camera.
            DataSourceChangeRouter router = new DataSourceChangeRouter();
            router.DSChangeFailed += SSCDataSourceChange;
            router.DSChanged += SSCDataSourceChange;
            if (!_coreSSC.AddCallback(router))
                throw new InvalidOperationException("BeamPeekConnector is unable to add callback to ISourceSelectConnect");

            // Neither of these routers is subscribed here; ConnectDataSource and ConnectPowerMeter
            // attach them once their parts are selected.
            _dataSourceRouter = new RawDataSourceRouter(nameof(BeamPeekConnector));
            _dataSourceRouter.CameraOnlineChange += OnDataSourceStatusChange;

            _pmRouter = new PowerMeterChangeRouter();
            _pmRouter.PMChanged += OnPowerMeterChange;
        }

        /// <summary>
        /// Gets the connected device.
        /// </summary>
        /// <value>
        /// The connected device.
        /// </value>
        public IBPInfo ConnectedDevice
        {
            get
            {
                return _connectedDevice;
            }
            private set
            {
                // Reference comparison: assigning the instance already held sends no notification,
                // so a repeated ID change for the same device stays quiet.
                if (_connectedDevice == value)
                    return;

                _connectedDevice = value;

                // Listeners run synchronously inside the setter, after the field is updated, so
                // they read the new value.
                _callbacks.CallAll(x => x.ConnectedDeviceChange(this));
            }
        }

        /// <summary>
        /// Connects to the specified device
        /// </summary>
        /// <param name="info">The device information.</param>
        /// <returns></returns>
        public bool Connect(IBPInfo info)
        {
            // An existing connection is torn down first, even when info is null, so Connect(null)
            // ends any connection and returns false.
            if (ConnectedDevice != null)
                Disconnect();
            if (info == null)
                return false;

            // Short-circuit order: if no camera is found, the power meter is never enumerated, and
            // the Disconnect below releases the device that did connect.
            if (ConnectBPDevice(info) && ConnectDataSource(_bPDevice.Camera) && ConnectPowerMeter(_bPDevice.PowerMeter))
            {
                // Recorded only after all three parts are linked. Exceptions from the AutoX and
                // settings steps leave Connect without calling Disconnect.
                ConnectedDevice = info;

                TurnOnAutoXCalibration();

                SaveCalibration();
                return true;
            }

            // Runs after any failed step and releases only the parts that report being linked.
            Disconnect();
            return false;
        }

        /// <summary>
        /// Disconnects this instance from the camera.
        /// </summary>
        public void Disconnect()
        {
            // Each part is released only if it is actually linked, so this can run after a partial
            // connect or more than once. The source change it causes is not taken for a loss.
            _disconnecting = true;
            // Resolved through the raw data source trunk, so it is null when no source is selected
            // and the meter step is skipped.
            IPowerMeterSelectConnect pmConnect = GetPowerMeterConnector();
            if (pmConnect != null && pmConnect.SelectedPowerMeterInfo != null)
            {
                // The callback comes off before the meter disconnects, so OnPowerMeterChange does
                // not see this deselection and start a nested Disconnect.
                pmConnect.RemoveCallback(_pmRouter);
                pmConnect.Disconnect();
            }

            // Detached before the source is deselected, so the camera going offline is not passed
            // to OnDataSourceStatusChange.
            ISupportServerChange srcSC = _coreSSC.RawDataSourceTrunk?.GetInterfaceX("RAW_DATA_SOURCE") as ISupportServerChange;
            if (srcSC != null)
                srcSC.RemoveCallback(_dataSourceRouter);

            if (_coreSSC.DataSourceInfo != null)
                _coreSSC.SelectDataSource(null);

            if (_bPDevice.CurrentDevice != null)
            {
                _bPDevice.Disconnect();
            }

            // Cleared last; until then the loss handlers still see a device, but the source change
            // handler passes over the deselection made here.
            ConnectedDevice = null;
            // Cleared so later selection changes are checked again for a lost camera.
            _disconnecting = false;
        }

        private bool ConnectBPDevice(IBPInfo bpInfo)
        {
            if (!_bPDevice.Connect(bpInfo))
            {
                // The failure is logged here, and Connect's Disconnect then undoes any partial
                // state.
                _errorLog.Log(ErrorID.BPCONNFAIL, "Error: Failed to connect to BeamPeek device.");
                return false;
            }
            return true;
        }

        private bool ConnectDataSource(string cameraSN)
        {
            IList<Fenreria.Interfaces.DataSource.IDSInfo> dsInfoList = _dsFinder.EnumerateDataSources();
            // First match wins. A serial containing the camera string matches, for example "1234"
            // in "CAM-1234"; a data source name must equal the string exactly.
            IDSInfo dataSourceInfo = dsInfoList.FirstOrDefault((x) => x.SerialNumber.Contains(cameraSN) || x.DataSourceName.Equals(cameraSN));
            if(dataSourceInfo == null)
            {
                _errorLog.Log(ErrorID.CLIENT_CONNECT, "Error: Camera not detected.");
                return false;
            }
            // Success is judged by reading DataSourceInfo back and comparing references, not by a
            // return value.
            _coreSSC.SelectDataSource(dataSourceInfo);

            ISupportServerChange dataSourceChange = (_coreSSC.RawDataSourceTrunk as ISupportGetInterfaceX)?.GetInterfaceX("RAW_DATA_SOURCE") as ISupportServerChange;
            // If the selection did not take, short-circuiting skips AddCallback, so the router is
            // only attached to the source that was chosen.
            if (_coreSSC.DataSourceInfo != dataSourceInfo || !dataSourceChange.AddCallback(_dataSourceRouter))
            {
                _errorLog.Log(ErrorID.CONNECT_CAMERA, "Error: Could not connect to camera.");
                return false;
            }
            return true;
        }

        private bool ConnectPowerMeter(string powerMeterSN)
        {
            IPowerMeterSelectConnect pmConnect = GetPowerMeterConnector();
            IPowerMeterEnumerator pmEnumerator = GetPowerMeterEnumerator();

            if (pmConnect == null || pmEnumerator == null)
                return false;

            // Matches the first meter whose serial number contains the device's PowerMeter string.
            IPMInfo pmInfo = pmEnumerator.EnumeratePowerMeters().FirstOrDefault((x) => x.SerialNumber.Contains(powerMeterSN));

            if (pmInfo == null)
            {
                _errorLog.Log(ErrorID.POWER_METER, "Error: Power meter not detected.");
                return false;
            }

            pmConnect.SelectPowerMeter(pmInfo);

            // A null selection gives a null DisplayName, which differs from the chosen name and
            // counts as failure; the router is only added after the name matches.
            if (pmConnect.SelectedPowerMeterInfo?.DisplayName != pmInfo.DisplayName || !pmConnect.AddCallback(_pmRouter))
            {
                _errorLog.Log(ErrorID.CONNECT_POWER_METER, "Error: Power meter connection failed.");
                return false;
            }

            return true;
        }

        private void TurnOnAutoXCalibration()
        {
            // Looked up on every connect and throws if missing. AutoX is enabled, then started
            // only when it is not already on, because ToggleStart flips the current state.
            IAutoX autoX = _dsTrunk.GetInterfaceX("AUTOX") as IAutoX ?? throw new InvalidOperationException("BeamPeekConnector cannot locate AUTOX");
            autoX.AutoXEnabled = true;

            if (!autoX.AutoXOn)
                autoX.ToggleStart();
        }

        private void SaveCalibration()
        {
            // Offsets are read from the device after it connects and stored under
            // CALIBRATION_OFFSETS in the result engine's settings.
            IPersistentStateDictionary calDictionary = new PersistentStateDictionary();
            calDictionary.Add("XOFFSET", _bPDevice.XOffset);
            calDictionary.Add("YOFFSET", _bPDevice.YOffset);
            calDictionary.Add("FOCALPLANEOFFSET", _bPDevice.FocalPlaneOffset);

            IManageProgrammableSettings progSettings = _resultEngine.GetInterfaceX("RESULT_SETTINGS") as IManageProgrammableSettings ?? throw new InvalidOperationException("BeamPeekConnector cannot locate IManageProgrammableSettings");
            progSettings.AddSettings("CALIBRATION_OFFSETS", calDictionary);
        }

        /// <summary>
        /// Adds the callback.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <returns></returns>
        public bool AddCallback(IServerChange callback)
        {
            // A callback that is not an IConnectedDeviceChange is passed on as null.
            return _callbacks.AddCallback(callback as IConnectedDeviceChange);
        }

        /// <summary>
        /// Removes the callback.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <returns></returns>
        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IConnectedDeviceChange);
        }

        /// <summary>
        /// Event refresh.
        /// </summary>
        /// <param name="callback">The callback.</param>
        public void EventRefresh(IServerChange callback)
        {
            // Pushes the current connection to one listener on request, using the same call the
            // setter makes for all listeners.
            if (!(callback is IConnectedDeviceChange connectedChangeCallback))
                return;

            connectedChangeCallback.ConnectedDeviceChange(this);
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <returns></returns>
        public IPersistentStateDictionary GetState()
        {
            // Stays empty when no device is recorded; otherwise holds its serial number and ID.
            PersistentStateDictionary returnable = new PersistentStateDictionary();
            if (ConnectedDevice != null)
            {
                returnable.Add("BP_DEVICE_SN", ConnectedDevice.SN);
                returnable.Add("BP_DEVICE_ID", ConnectedDevice.ID);
            }

            return returnable;
        }

        /// <summary>
        /// Sets the state.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        public void SetState(IPersistentStateDictionary nodes)
        {

        }

        private IPowerMeterSelectConnect GetPowerMeterConnector()
        {
            // Both helpers go through POWERMETER_TRUNK under the selected source's raw trunk, and
            // any missing link along the way yields null.
            ISupportGetInterfaceX powerMeterTrunk = _coreSSC.RawDataSourceTrunk?.GetInterfaceX("POWERMETER_TRUNK") as ISupportGetInterfaceX;

            return powerMeterTrunk?.GetInterfaceX(PowerMeterInterfaces.POWERMETERSELECTCONNECT.ToString()) as IPowerMeterSelectConnect;
        }

        private IPowerMeterEnumerator GetPowerMeterEnumerator()
        {
            ISupportGetInterfaceX powerMeterTrunk = _coreSSC.RawDataSourceTrunk?.GetInterfaceX("POWERMETER_TRUNK") as ISupportGetInterfaceX;

            return powerMeterTrunk?.GetInterfaceX(PowerMeterInterfaces.POWERMETERENUMERATOR.ToString()) as IPowerMeterEnumerator;
        }

        private void OnDataSourceStatusChange(object sender)
        {
            if (!(sender is IRawDataSource dataSource))
                throw new InvalidOperationException("Expected to have IRawDataSource here");

            // Status changes are ignored when no device is recorded, including after Disconnect
            // has cleared it.
            if (ConnectedDevice == null)
                return;

            // Only a source going offline counts as a loss; coming online is ignored.
            if (!dataSource.IsOnline)
            {
                _errorLog.Log(ErrorID.UNEXPECTED_DISCONNECT, "Unexpected disconnect.");
                Disconnect();
            }
        }

        private void OnDeviceIDChange(object sender)
        {
            if (!(sender is IBPDevice device))
                throw new InvalidOperationException("Expected to have IBPDevice here");

            // Mirrors the device's CurrentDevice; a null there clears ConnectedDevice and notifies
            // listeners.
            ConnectedDevice = device.CurrentDevice;
        }

        private void SSCDataSourceChange(object sender)
        {
            if (!(sender is ISourceSelectConnect sourceConnect))
                throw new InvalidOperationException("This event should only come from ISourceSelectConnect");

            if (ConnectedDevice == null || _disconnecting)
                return;

            // A cleared selection, or a source whose serial no longer contains the camera string,
            // is treated as losing the camera.
            if (sourceConnect.DataSourceInfo == null || !sourceConnect.DataSourceInfo.SerialNumber.Contains(_bPDevice.Camera))
            {
                _errorLog.Log(ErrorID.UNEXPECTED_DISCONNECT, "Unexpected disconnect.");
                Disconnect();
            }
        }

        private void OnPowerMeterChange(object sender)
        {
            if (ConnectedDevice == null)
                return;

            IPowerMeterSelectConnect pmConnect = GetPowerMeterConnector();

            // A missing meter, or one whose serial is not exactly the device's PowerMeter value,
            // counts as a loss.
            if(pmConnect?.SelectedPowerMeterInfo?.SerialNumber != _bPDevice.PowerMeter)
            {
                _errorLog.Log(ErrorID.UNEXPECTED_DISCONNECT, "Unexpected disconnect.");
                Disconnect();
            }
        }
    }
}

/*
 * Connects to one selected power meter and keeps its readings current. SelectPowerMeter runs the
 * trunk's enumerator, opens the meter whose serial number matches, and registers two routers so
 * that measurements and unplug notices reach this object. It then sets every channel to auto range
 * and starts streaming. Each measurement is rescaled into an engineering prefix before it is
 * stored in _reading. The Channel, Trigger and WaveLength setters stop and restart the stream
 * through the same API, and a nested Monitor thread resets and reselects a Juno meter when no data
 * arrives.
 */
using System;
using System.Threading;
using EvsaLix.Configuration;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.PowerMeter;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;
using Fenreria.Interfaces.Privilege;
using EvsaLix.Application;
using Fenreria.Interfaces.Events;

namespace Mivelin.PowerMeter.ComLM
{
    /// <summary>
    /// The trunk registers one instance of this class under both the select-connect and the power
    /// meter keys, so the selector and the selected meter are the same object.
    /// </summary>
    public class ComLMSelectConnect : PowerMeterBase, IPowerMeterSelectConnect, ISupportServerChange, IPersistent, IPrivilege
    {
        private readonly ICoreLogicTrunk _trunk;
        /// <summary>
        /// Stays null until a selection succeeds, and is then set to this instance.
        /// </summary>
        private IPowerMeter _currentPowerMeter;
        /// <summary>
        /// Created only for Juno models and reused on later selections.
        /// </summary>
        private Monitor _monitor;
        /// <summary>
        /// The router events are subscribed once here, while registration with the API happens on
        /// each selection; this keeps handlers from being attached twice.
        /// </summary>
        private readonly MeasureArrivedRouter _measureArrivedRouter = new MeasureArrivedRouter();
        private readonly UnplugArrivedRouter _unplugArrivedRouter = new UnplugArrivedRouter();

        public ComLMSelectConnect(ICoreLogicTrunk trunk)
        {
            _trunk = trunk;
            _measureArrivedRouter.MeasureArrivedEvent += MeasureArrivedEvent;
            _unplugArrivedRouter.UnplugArrivedEvent += UnplugArrivedEvent;
        }

        private void UnplugArrivedEvent(object sender)
        {
            // Resolves the select-connect through the trunk rather than calling Disconnect on
            // this, so whichever object the trunk holds is the one that gets closed.
            var pmsc = ((ISupportGetInterfaceX)_trunk).GetInterfaceX(PowerMeterInterfaces.POWERMETERSELECTCONNECT.ToString()) as IPowerMeterSelectConnect;
            pmsc?.Disconnect();
        }

        private void MeasureArrivedEvent(object obj)
        {
            // The monitor is told about data before the reading is inspected, so even an infinite
            // or unparsable reading counts as a sign of life.
            _monitor?.DataReceived();
            try
            {
                var margs = obj as MeasureArrivedEventArgs;
                if (margs != null)
                {
                    _reading = margs.Measurement;
                }

                // An infinite value is stored unscaled, and its units keep their incoming case
                // with no prefix.
                if (double.IsInfinity(_reading.Value))
                {
                    return;
                }

                // Get the inticated exponent
                int exponent = 0;
                double res = Math.Abs(_reading.Value);
                // A zero reading skips both loops and keeps exponent 0 and plain units. The first
                // loop brings the magnitude to 10 or below and the second lifts it to 1 or above,
                // in steps of 1000. For example, 0.0025 W becomes 2.5 with exponent 1 and units
                // "mW". 25000 W becomes 0.025 after two divisions, then 25 after one
                // multiplication, giving exponent -1 and "kW".
                if (res > 0)
                {
                    while (res > 10)
                    {
                        exponent = exponent - 1;
                        res = res / 1000;
                        _reading.Value = _reading.Value / 1000;
                    }
                    while (res < 1)
                    {
                        exponent = exponent + 1;
                        res = res * 1000;
                        _reading.Value = _reading.Value * 1000;
                    }
                }

                // Units are upper-cased before the prefix is added, so the lower-case prefixes m,
                // u, n and p stay distinguishable from M.
                var u = _reading.Units.ToUpper();
                string c = "";

                switch (exponent)
                {
                    case -2:
                        c = "M";
                        break;
                    case -1:
                        c = "k";
                        break;
                    case 1:
                        c = "m";
                        break;
                    case 2:
                        c = "u";
                        break;
                    case 3:
                        c = "n";
                        break;
                    case 4:
                        c = "p";
                        break;
                }
                // With exponent 0, c stays empty and only the upper-cased units are stored.
                _reading.Units = c + u;
            }
            catch (Exception)
            { }
        }

        public void Disconnect()
        {
            // The callbacks are removed even when the device is already closed, so no measurement
            // or unplug event arrives after Disconnect.
            var api = API;
            ((ISupportServerChange)api).RemoveCallback(_measureArrivedRouter);
            ((ISupportServerChange)api).RemoveCallback(_unplugArrivedRouter);
            if (!api.DeviceIsOpen()) return;

            api.StopAllStreams();

            //Disable KeyFeg Data Writing
            api.Write("KF 0");
            // The reply to "KF 0" is read and discarded before closing, the same sequence the
            // enumerator uses.
            string temp;
            api.Read(out temp);

            // close the device
            api.CloseDevice();
        }

        public ICoreLogicTrunk PowerMeterCoreLogicTrunk => _trunk;

        public void SelectPowerMeter(IPMInfo pmInfo)
        {
            //The successful call to select power meter is really a pass through Connect, Select Channel, and Start Measuring
            //These three calls however will also confirm SelectPowerMeter, Connect, Select Channel, and Start Measuring events

            IMivelinComLMAPI api = this.API;
            
            //We need to make sure that the enumerator will be able to correctly create a new Interface by enumerating the
            //corresponding IPMInfo. This has merit since in many ways IPMInfo = Interface.SerialNumber
            IPowerMeterEnumerator enumerator = ((ISupportGetInterfaceX)_trunk).GetInterfaceX(
                                   PowerMeterInterfaces.POWERMETERENUMERATOR.ToString()) as IPowerMeterEnumerator;
            // Enumeration opens and closes every device, and restores a prior selection if one was
            // open. This happens before the target device is opened here.
            var list = enumerator.EnumeratePowerMeters();
            foreach (var current in list)
            {
                // Matching is by serial number only. If nothing matches, the method returns
                // quietly and the previous selection stays in place.
                if (current.SerialNumber == pmInfo.SerialNumber)
                {
                    // The device is opened by the serial number of the requested info, not by the
                    // name reported during the USB scan.
                    var resault = api.OpenUSBDevice(pmInfo.SerialNumber);
                    if (resault != PMReturnType.PM_NO_ERROR)
                    {
                        throw new PowerMeterArgumentException("Error: " + pmInfo.ToString() + " - is not connected to the computer or not enumerating properly.");
                    }

                    // Update member variables
                    _pmInfo = current;
                    _currentPowerMeter = this;
                    // IDString has the form "Ch{n} - name", so the character at index 2 is the
                    // one-based channel digit. For example, "Ch2 - X" gives 2 - 1 = 1. Assigning
                    // Channel runs the setter, which switches the hardware channel and starts a
                    // stream.
                    this.Channel = (short)(int.Parse(_pmInfo.ChannelInfo[0].IDString.Substring(2, 1)) - 1);

                    // Registration failures throw after the device is already open. A previous
                    // selection's registration is replaced.
                    ((ISupportServerChange)api).RemoveCallback(_measureArrivedRouter);
                    ((ISupportServerChange)api).RemoveCallback(_unplugArrivedRouter);
                    // If either registration fails, the exception leaves the device open with the
                    // new selection already recorded.
                    if (!((ISupportServerChange)api).AddCallback(_measureArrivedRouter))
                    {
                        throw new PowerMeterArgumentException("ComLMSelectConnect failed to register for measuremant events");
                    }
                    if (!((ISupportServerChange)api).AddCallback(_unplugArrivedRouter))
                    {
                        throw new PowerMeterArgumentException("ComLMSelectConnect failed to register for API unplug events");
                    }

                    // Streams are stopped before the range changes, because the Channel setter
                    // above has already started one.
                    api.StopAllStreams();

                    foreach (var channel in _pmInfo.ChannelInfo)
                    {
                        // Get the current channel
                        int channelNo = (short)(int.Parse(channel.IDString.Substring(2, 1)) - 1);

                        // first get a ranges of indices that we can record to later set again
                        // Get a list of range options
                        object ranges;
                        int index;
                        // index is the current range selection; only the option list is used here.
                        api.GetRanges(channelNo, out index, out ranges);
                        string[] options = ranges as string[];
                        // A channel with no range list keeps its current range.
                        if (options == null)
                        {
                            continue;
                        }

                        // load the auto range
                        for (int i = 0; i < options.Length; i++)
                        {
                            // Options are compared exactly, so a channel without an "AUTO" entry
                            // keeps its current range.
                            if (options[i] == "AUTO")
                            {
                                api.SetRange(channelNo, i);
                                break;
                            }
                        }
                    }
                    // The stream restarts only on the first listed channel that was chosen above.
                    api.StartStream((int) this.Channel);
                    
                    // Juno power meters are watched and reconnected if no data arrives
                    if (_pmInfo.ModelNumber.Equals("Juno"))
                    {
                        // A second Juno selection reuses the monitor. Target resets the retry
                        // count only when the info differs from the current target.
                        if (_monitor == null)
                        {
                            // The monitor is created only after the callbacks are registered, so
                            // data arriving from the stream can mark it as responsive.
                            _monitor = new Monitor(this, _pmInfo);
                        }
                        else
                        {
                            _monitor.Target = _pmInfo;
                        }
                        // A false result, once the retries are used up, is ignored, and the meter
                        // stays selected without a watcher.
                        _monitor.Verify();
                    }

                    // Only the first matching meter is selected.
                    break;
                }
            }
        }

        public IPowerMeter SelectedPowerMeter => _currentPowerMeter;

        public IPMInfo SelectedPowerMeterInfo => _pmInfo;

        //The Channel is read/write but not called from API.  The call back does not get registered for this call.
        //However the call must fire in order for the dialogs to update
        public override short Channel
        {
            get
            {
                return _channel;  
            }
            
            set
            {
                // The stored reading is cleared to 0 W at time 0 for any value. Values outside 0
                // to 3 are stored without touching the device and raise no change event.
                _channel = value;
                _reading.Value = 0;
                _reading.Units = "W";
                _reading.Time = 0;

                if (value >= 0 && value <= 3)
                {
                    var op = API;
                    PMMeasurementMode measureMode;
                    try
                    {
                        // change to the next channel
                        op.StopAllStreams();
                        op.EnableImmediateMode(value);

                        // Get measurement mode
                        op.GetCurrentMeasurementMode(value, out measureMode);
                    }
                    catch
                    {
                        // On an API failure the change event still fires so the dialogs refresh,
                        // but no stream is restarted.
                        _powerMeterChannelChangeCallbacks.CallAll(callback => callback.PowerMeterChannelChanged(this));
                        return;
                    }

                    // The units default to "W" and switch to "J" only for energy mode.
                    // MeasureArrivedEvent later adds a prefix to whatever units each measurement
                    // carries.
                    if (measureMode == PMMeasurementMode.PM_MODE_ENERGY)
                    {
                        _reading.Units = "J";
                    }

                    op.StartStream(value);

                    // Fire the event
                    _powerMeterChannelChangeCallbacks.CallAll(callback => callback.PowerMeterChannelChanged(this));
                }
            }
        }

        public override bool Trigger
        {
            set
            {
                // The external trigger is set on the current channel, as 1 for on and 0 for off.
                API.SetExtTrigOnOff(_channel, (short)(value ? 1 : 0));
                _trigger = value;
                _powerMeterTriggerChangeCallbacks.CallAll(callback => callback.PowerMeterTriggerChanged(this));
            }
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null) return;
            // Each value sits in its own try block, so a missing or mistyped entry skips only that
            // value. Restoring Channel goes through the setter and so restarts the hardware
            // stream.
            try { Channel = (short)nodes[ChannelInfoState.Channel.ToString()]; }
            catch { }

            try { Scale = (double)nodes[PMInfoState.Scale.ToString()]; }
            catch { }

            var pmState = nodes[PMInfoState.PMState.ToString()] as IPersistentStateDictionary;
            if (pmState != null)
            {
                // The config object is created by the trunk on first request, so restoring its
                // state works even if it was never used before.
                var p = ((ISupportGetInterfaceX)PowerMeterCoreLogicTrunk).GetInterfaceX(PowerMeterInterfaces.POWERMETERCONFIG.ToString()) as IPersistent;
                if (p != null)
                    p.SetState(pmState);
            }
        }

        public IPersistentStateDictionary GetState()
        {
            var nodes = new PersistentStateDictionary();
            if (_pmInfo == null)
            {
                // The check comes after the dictionary is created but before anything is written,
                // so no partial state is returned.
                throw new PowerMeterNotSelectedException("You must Select a Power Meter before you can save the state");
            }
            nodes[ChannelInfoState.Channel.ToString()] = _channel;
            nodes[PMInfoState.Scale.ToString()] = _scale;

            var p = ((ISupportGetInterfaceX) _trunk).GetInterfaceX(PowerMeterInterfaces.POWERMETERCONFIG.ToString()) as IPersistent;
            // The config state is nested under its own key, matching the lookup that SetState
            // performs.
            if (p != null) nodes[PMInfoState.PMState.ToString()] = p.GetState();
            return nodes;
        }

        public override string[] AvailableWaveLengths
        {
            get
            {
                object options;
                int selection;
                API.GetWavelengths(Channel, out selection, out options);
                var t = options as string[];
                // Returns an empty array rather than null when the device gives no list.
                return t ?? new string[] {};
            }
        }

        public override string WaveLength
        {
            get
            {
                int selection;
                object options;
                API.GetWavelengths(Channel, out selection, out options);
                var t = options as string[];

                if (t != null)
                {
                    // selection is used directly as an index into the device's option list.
                    return t[selection];
                }
                return "";
            }
            set
            {
                var op = API;
                int selection;
                object options;
                op.GetWavelengths(Channel, out selection, out options);
                var t = options as string[];
                if (t == null)
                    return;
                int index = 0;
                // The value must match an option exactly. An unknown value is ignored, and
                // choosing the option already selected causes no stream restart and no event.
                foreach (var s in t)
                {
                    if (s == value)
                    {
                        if (index != selection)
                        {
                            op.StopAllStreams();
                            op.SetWavelength(Channel, index);
                            op.StartStream(Channel);
                            _powerMeterWaveLengthChangeCallbacks.CallAll(callback => callback.PowerMeterWavelengthChanged(this));
                        }
                        return;
                    }
                    index++;
                }
            }
        }

        public IPrivilegeDictionary GetPrivilege()
        {
            throw new NotSupportedException();
        }

        public void GetPrivilege(ref IPrivilegeDictionary privileges)
        {
            throw new NotSupportedException();
        }

        public void SetPrivilege(IPrivilegeDictionary privilege)
        {
            throw new NotSupportedException();
        }

        public bool GetEnabled(ApplicationTypes applicationType, string panel)
        {
            throw new NotSupportedException();
        }

        public bool GetEnabled(string panel)
        {
            throw new NotSupportedException();
        }

        
        /// <summary>
        /// The API is looked up through the trunk on every access. A missing API raises
        /// InvalidOperationException instead of a null reference.
        /// </summary>
        private IMivelinComLMAPI API
        {
            get
            {
                var api = ((ISupportGetInterfaceX)_trunk).GetInterfaceX(
                MivelinPowerMeterInterfaces.MIVELIN_COM_LM_API.ToString()) as IMivelinComLMAPI;
                if (api != null)
                {
                    return api;
                }
                throw new InvalidOperationException("ComLMSelectConnect is unable to find the api");  
            }
        }

        #region Monitor

        // A non-responsive power meter should be re-connected.
        // Sometimes this cures the problem
        class Monitor
        {
            /// <summary>
            /// TIMEOUT and DT are in milliseconds: the watcher polls every 500 ms for up to 10 s,
            /// about 20 checks.
            /// </summary>
            private const int TIMEOUT = 10000;
            private const int DT = 500;
            private const int RETRIES = 5;
            /// <summary>
            /// Counts down once per Verify call, including the first one at selection, so at most
            /// five watch periods are started for one target.
            /// </summary>
            private int _retriesLeft = RETRIES;
            private IPMInfo _target;
            private readonly ComLMSelectConnect _parent;
            private Thread _monitorThread;
            private bool _dataReceived;

            public IPMInfo Target
            {
                // The getter is private, so only this class and the watch thread read the target.
                private get { return _target; }
                set
                {
                    if (value == null)
                    {
                        // Destruct
                        Abort();
                        return;
                    }
                    if (value.Equals(_target)) return;
                    _target = value;
                    // A new target starts unconfirmed, so the next watch period demands fresh
                    // data.
                    _dataReceived = false;
                    _retriesLeft = RETRIES;
                }
            }

            public Monitor(ComLMSelectConnect parent, IPMInfo target)
            {
                _parent = parent;
                Target = target;
            }

            public bool Verify()
            {
                if (_retriesLeft == 0)
                {
                    return false;
                }

                _retriesLeft--;

                _monitorThread = new Thread(() =>
                {
                    // As a background thread, a pending watch does not keep the process alive at
                    // shutdown.
                    Thread.CurrentThread.IsBackground = true;
                    var endTime = DateTime.Now.AddMilliseconds(TIMEOUT);
                    while (!_dataReceived && DateTime.Now < endTime)
                    {
                        Thread.Sleep(DT);
                    }

                    // A reselect for the same target does not clear _dataReceived. A meter that
                    // stayed silent therefore stays flagged, and the next Verify watches it again
                    // with one fewer retry.
                    if (!_dataReceived)
                    {
                        // Target is read again at this point, so a target cleared or changed
                        // during the wait is what ResetAPI receives.
                        _parent.ResetAPI(Target);
                        return;
                    }
                })
                { Name = "ComLMSelectConnect Monitor" };

                _monitorThread.Start();
                return true;
            }

            private void Abort()
            {
                _target = null;
                _dataReceived = true;
            }

            public void DataReceived()
            {
                _dataReceived = true;
            }
        }

        private void ResetAPI(IPMInfo target)
        {
            // The reset runs only when the monitored target is still the current selection, so a
            // watcher for a meter that was replaced does nothing.
            if (target != null && target.Equals(_pmInfo))
            {
                Disconnect();
                API.ResetAPI();
                // Reselecting enumerates, reopens and re-registers the meter, and then calls
                // Verify again, which uses up another retry.
                SelectPowerMeter(_pmInfo);
            }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.PowerMeter;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Shared;

namespace Mivelin.PowerMeter.ComLM
{
    //EnumeratePowerMeters is the first line of defense in the process of finding
    //and assigning drivers. The enumerator finds and creates a list of power meters.
    //The drivers will only be shown for selections based on the complete power meter
    //information and not just by the name. EnumeratePowerMeter therefore is responsible
    //for reporting a reliable Manufacturer and Model information.
    public class ComLMEnumerator : IPowerMeterEnumerator
    {
        private readonly ICoreLogicTrunk _trunk;
        public ComLMEnumerator(ICoreLogicTrunk trunk)
        {
            _trunk = trunk;
        }

        /// <summary>
        /// Returns an empty list when the API is absent, no names come back, or no device reports a
        /// usable channel.
        /// </summary>
        public IList<IPMInfo> EnumeratePowerMeters()
        {
            var list = new List<IPMInfo>();
            IPMInfo currentPMInfo = null;
            short currentChannel = 0;
            bool deviceWasOpen = false;
            IPowerMeter currentPowerMeter = null;
            IPowerMeterSelectConnect selectConnect = null;

            // Get the api interface
            IMivelinComLMAPI api = ((ISupportGetInterfaceX)this._trunk).GetInterfaceX(MivelinPowerMeterInterfaces.MIVELIN_COM_LM_API.ToString()) as IMivelinComLMAPI;
            if (api == null) return list;

            //Scan USB Devices
            object names;
            PMReturnType result = api.ScanUSB(out names);

            // A device already open makes the scan fail, so streaming stops and the current
            // selection and channel are saved before scanning again.
            if (result == PMReturnType.PM_DEVICE_OPEN)
            {
                // The power meter already in use is stopped so the scan can run; its selection is restored afterwards
                deviceWasOpen = true;
                api.StopAllStreams();
                selectConnect = ((ISupportGetInterfaceX)this._trunk).GetInterfaceX(PowerMeterInterfaces.POWERMETERSELECTCONNECT.ToString()) as IPowerMeterSelectConnect;
                currentPMInfo = selectConnect != null ? selectConnect.SelectedPowerMeterInfo : null;
                currentPowerMeter = ((ISupportGetInterfaceX)this._trunk).GetInterfaceX(PowerMeterInterfaces.POWERMETER.ToString()) as IPowerMeter;
                // Assumes the POWERMETER interface resolves whenever a device was open; a null
                // here throws.
                currentChannel = currentPowerMeter.Channel;
                api.ScanUSB(out names);
            }

            // If the name arrary is null then there are no connected power meters and we are finished enumerating
            if (names == null) return list;

            string[] deviceNamesArray = names as string[];

            //Give this some time to settle and try again if nothing found
            for (int repeatCount = 0; repeatCount < 5 && deviceNamesArray.Length == 0; repeatCount++)
            {
                System.Threading.Thread.Sleep(100);
                api.ScanUSB(out names);
                if (names == null)
                    return list;
                deviceNamesArray = names as string[];
            }

            // Reset the devices if the first device is unidentified
            foreach (var deviceName in deviceNamesArray)
            {
                if (!deviceName.Contains("Unidentified device")) break;

                result = api.ResetAllDevices();

                if (result != PMReturnType.PM_NO_ERROR) break;
                // Re-Scan USB Devices
                api.ScanUSB(out names);

                if (names == null)
                    return list;

                deviceNamesArray = names as string[];
                break;
            }

            // Now look for associating DLL files for each device.
            foreach (var deviceName in deviceNamesArray)
            {
                // Each device is opened, queried and closed in turn, so only one is open at a
                // time.
                if (!deviceName.Contains("Unidentified device"))
                {
                    api.OpenUSBDevice(deviceName);
                    string model = "";
                    string version = "";
                    string serialNumber = "";

                    api.GetDeviceInfo(out model, out version, out serialNumber);
                    PMInfo pmInfo = new PMInfo("Ophir", model, serialNumber, false, "Mivelin.PowerMeter.ComLM.dll");
                    IList<IChannelInfo> channelList = new List<IChannelInfo>();

                    // check for Channels
                    for (int i = 0; i < 4; ++i)
                    {
                        string serial = "";
                        string name = "";
                        string detector = "";

                        result = api.GetSensorInfo(i, out serial, out name, out detector);
                        if (PMReturnType.PM_NO_SENSOR == result) break;

                        // IDString starts with "Ch" and a one-digit channel number, which
                        // SelectPowerMeter parses back out of character 2.
                        ChannelInfo cInfo = new ChannelInfo { IDString = $"Ch{i + 1} - {name}", NameString = detector, SerialNumber = serial };
                        if (cInfo.NameString.Length > 0 && !cInfo.NameString.Contains("NOHEAD"))
                            channelList.Add(cInfo);
                    }

                    // A meter with no usable channel is left out of the list.
                    if (channelList.Count > 0)
                    {
                        pmInfo.ChannelInfo = channelList;
                        list.Add(pmInfo);
                    }

                    // Disable KeyFeg Data Writing
                    api.Write("KF 0");
                    string temp;
                    api.Read(out temp);

                    // close the device
                    api.CloseDevice();
                }
            }

            // Restore the power meter that was in use before the scan
            if (deviceWasOpen)
            {
                if (selectConnect != null)
                    selectConnect.SelectPowerMeter(currentPMInfo);
                currentPowerMeter.Channel = currentChannel;
            }

            return list;
        }
    }
}

/*
 * Scans SYSTEM\CurrentControlSet\Enum under HKEY_LOCAL_MACHINE three levels deep: enumerator keys,
 * then device keys whose names match the VID/PID pattern, then instance keys. From each instance
 * that has a "Device Parameters" subkey, it reads the PortName value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BeamPeek.Interfaces.Hardware;
using System.Resources;
using System.Collections;
using Microsoft.Win32;

namespace BeamPeekHardware
{
    //Gets the COM ports for our BP's from the registry.
    public class USBToCom:IUSBToCom
    {
        public IList<string> GetComPorts(string vid, string pid)
        {
                // For example, vid "0403" and pid "6001" give "^VID_0403.PID_6001". This matches
                // "VID_0403&PID_6001" in any case, because the "." accepts any separator. The
                // pattern is anchored only at the start, so names with extra suffixes also match.
                string vidPidRegEx = "^VID_" + vid + ".PID_" + pid;
                Regex regex = new Regex(vidPidRegEx, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var comPorts = new List<string>();

                var enum_key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum");
                // Each subkey at this level is an enumerator, and its own subkeys are device IDs
                // tested against the pattern.
                foreach (string serial in enum_key.GetSubKeyNames())
                {
                    RegistryKey vid_PID = enum_key.OpenSubKey(serial);
                    foreach (string t in vid_PID.GetSubKeyNames())
                    {                        
                        if (regex.Match(t).Success)
                        {
                            RegistryKey vid_PIDKey = vid_PID.OpenSubKey(t);
                            foreach (string t_1 in vid_PIDKey.GetSubKeyNames())
                            {
                                RegistryKey device = vid_PIDKey.OpenSubKey(t_1);
                                // A matching instance without a "Device Parameters" key gives null
                                // here and is skipped.
                                RegistryKey deviceParameters = device.OpenSubKey("Device Parameters");
                                if (deviceParameters == null)
                                    continue;
                                // GetValue returns null when PortName is absent, so the list can
                                // hold null entries.
                                comPorts.Add((string)deviceParameters.GetValue("PortName"));
                            }
                        }
                    }
                }
                // The list is empty when no device key matches.
                return comPorts;
            
        }
    }
}

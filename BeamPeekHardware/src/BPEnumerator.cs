/*
 * Lists attached devices by asking the port finder for COM ports that match two VID/PID pairs,
 * opening each one, and reading its serial number and alias through a port communicator. Ports on
 * the second pair are kept only if they answer an identification probe with SIM_ID. A port that
 * refuses access is reported as in use. It carries the live SN and ID when BPDevice holds that
 * port, and a placeholder otherwise. A simulator entry is appended when a given assembly sits
 * beside this one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using BeamPeek.Interfaces.Common;
using BeamPeek.Interfaces.Hardware;
using Fenreria.TreePattern.Interfaces;
using BeamPeekCommon;
using BeamPeekCommon.Routers;

namespace BeamPeekHardware
{
    public class BPEnumerator : IBPEnumerator
    {
        #region Constructors
        /// <summary>
        /// Each of the five collaborators must be present in the trunk or construction throws.
        /// BeamPeekHardwareCLT returns its cached BPDevice here but a new port communicator,
        /// separate from the device's own.
        /// </summary>
        public BPEnumerator( ISupportGetInterfaceX hardwareTrunk )
        {
            _hardwareTrunk = hardwareTrunk;

            if ( _hardwareTrunk == null )
                throw new ArgumentNullException("hardwareTrunk");

            _errorLog = _hardwareTrunk.GetInterfaceX("ERROR_LOG") as IErrorLog;

            if ( _errorLog == null )
                throw new InvalidOperationException("No error log found in the hardware trunk");

            _injector = _hardwareTrunk.GetInterfaceX("PORT_INJECTOR") as IPortInjector;

            if (_injector == null)
                throw new InvalidOperationException("BPEnumerator cannot find an IPortInjector in the hardware trunk");

            _portCom = _hardwareTrunk.GetInterfaceX("PORT_COMMUNICATOR") as IBPPortCommunicator;

            if (_portCom == null)
                throw new InvalidOperationException("BPEnumerator cannot find an IBPPortCommunicator in the hardware trunk");

            _comFinder = _hardwareTrunk.GetInterfaceX("PORT_FINDER") as IUSBToCom;

            if ( _comFinder == null )
                throw new InvalidOperationException("BPEnumerator cannot find an IUSBToCom in the hardware trunk");

            _bpDevice = hardwareTrunk.GetInterfaceX("DEVICE") as IBPDevice;

            if ( _bpDevice == null )
                throw new InvalidOperationException("BPEnumerator cannot find an IBPDevice in the hardware trunk");
        }
        #endregion

        #region IBPEnumerator Members
        /// <summary>
        /// Order of the result: real devices, then probed second-pair ports, then the simulator
        /// entry.
        /// </summary>
        public IList<IBPInfo> Enumerate()
        {
            var list = EnumerateDevices(VID, PID);
            list.AddRange(EnumerateDevices(SIM_VID, SIM_PID));

            if (CheckForBeamMaker())
                list.Add(new SimulatorInfo());

            return list;
        }
        #endregion

        private static bool CheckForBeamMaker()
        {
            // Only the executing assembly's own directory is searched, not its subfolders.
            var directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var info = new DirectoryInfo(directory);
            var files = info.GetFiles("Fenreria.Source.BeamMaker.dll", SearchOption.TopDirectoryOnly);
            return files.Length > 0;
        }

        #region Helper Functions
        private List<IBPInfo> EnumerateDevices( string VID, string PID )
        {
            var temp = new List<IBPInfo>();

            // Every port opened here is closed in finally, including when a failed probe continues
            // out of the try.
            foreach ( var comPort in _comFinder.GetComPorts( VID, PID ) )
            {
                var serialPort = _injector.GetPort( comPort );

                try
                {
                    serialPort.Open();

                    // A second-pair port must answer "$ID" with exactly SIM_ID after trimming, or
                    // it is skipped.
                    if (VID == SIM_VID)
                    {
                        serialPort.WriteLine("$ID");
                        var response = serialPort.ReadLine().Trim();
                        if (response != SIM_ID)
                            continue;

                    }

                    // Null when any error was logged during the query, in which case the port is
                    // left out.
                    var info = GetDeviceInfo(_portCom, serialPort);

                    if (info != null)
                        temp.Add(info);
                }
                catch (Exception e)
                {
                    // Only "access denied" marks a port as busy; other errors drop the port. This
                    // is recognised by exception type or by the exact exception message text.
                    if (!(e is UnauthorizedAccessException) && !e.Message.Equals("Access to the port '" + comPort + "' is denied."))
                        continue;

                    // A throwaway BPInfo carries only the port so that IsConnectedTo can compare
                    // by port name.
                    var connected = _bpDevice.IsConnectedTo(new BPInfo(serialPort, string.Empty, string.Empty, false));

                    var info = connected 
                        ? new BPInfo( serialPort, _bpDevice.SN, _bpDevice.ID, true ) 
                        : new BPInfo( serialPort, "Device In Use", string.Empty, true );
                    temp.Add(info);
                }
                finally
                {
                    serialPort.Close();
                }
            } 
            return temp;
        }

        /// <summary>
        /// GetInfo returns empty strings instead of throwing, so failure is detected through the
        /// error log: a temporary ErrorRouter sets a flag when anything is logged while the two
        /// queries run. Errors from any other source in that window count as well.
        /// </summary>
        private IBPInfo GetDeviceInfo(IBPPortCommunicator portCom, ISerialPort port )
        {
            var router = new ErrorRouter();
            var portCommunicationfailed = false;
            router.ErrorOccurrance += error => { portCommunicationfailed = true; };

            if (!_errorLog.AddCallback( router ))
                _errorLog.Log( ErrorID.Generic, "Enumerator failed to register for errors" );

            // This retargets the enumerator's own communicator; BPDevice's communicator keeps its
            // port.
            portCom.SetPort( port );
            var SN = portCom.SerialNumber;
            var alias = portCom.ID;
            
            IBPInfo info = null;
            if ( !portCommunicationfailed )
                info = new BPInfo( port, SN, alias, false );

            // Unregistered after the queries so the flag stops collecting errors.
            _errorLog.RemoveCallback( router );
            return info;
        }
        #endregion

        #region Constants
        private const string VID      = "0BD3";
        private const string PID      = "BEA0";
        private const string SIM_VID  = "10C4";
        private const string SIM_PID  = "EA60";
        /// <summary>
        /// The exact trimmed reply a second-pair port must give to the "$ID" probe.
        /// </summary>
        private const string SIM_ID   = "*BeamPeekSim";
        #endregion

        #region Member Variables
        private readonly IPortInjector _injector;
        private readonly ISupportGetInterfaceX _hardwareTrunk;
        private readonly IErrorLog _errorLog;
        private readonly IBPPortCommunicator _portCom;
        private readonly IUSBToCom _comFinder;
        private readonly IBPDevice _bpDevice;

        #endregion
    }
}

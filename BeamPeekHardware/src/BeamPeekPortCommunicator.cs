/*
 * Speaks a line-based text protocol over whatever port SetPort last gave it. A query sends a "$"
 * command, reads one reply line and takes a leading '*' as acknowledgement, returning the rest
 * trimmed. Setters send a command with arguments and only log a rejection. Timeouts and rejections
 * are logged to the error log rather than thrown, and queries then return an empty string.
 */
using BeamPeek.Interfaces.Common;
using BeamPeek.Interfaces.Hardware;

using System;

using Fenreria.TreePattern.Interfaces;
using BeamPeekCommon;
using Fenreria.TreePattern;

namespace BeamPeekHardware
{
    public class BeamPeekPortCommunicator: IBPPortCommunicator
    {
        private readonly IErrorLog _error;
        /// <summary>
        /// Static, so all instances share it: the device's temperature polls and the enumerator's
        /// queries cannot interleave one command with another's reply.
        /// </summary>
        private static Object synchLock = new Object();
        private ISerialPort _currentPort;

        public BeamPeekPortCommunicator(ISupportGetInterfaceX hardwareTrunk)
        {
            _error = hardwareTrunk.GetInterfaceX("ERROR_LOG") as IErrorLog;

            if (_error == null)
                throw new InvalidOperationException("BeamPeekPortCommunicator could not find the error log in the hardware trunk" );
        }

        #region IBPPortCommunicator Members

        public string SerialNumber
        {
            get { return GetInfo("$sn\r"); }
        }

        public string BodyTemp
        {
            get { return GetInfo("$bi\r"); }
        }

        public string CameraTemp
        {
            get { return GetInfo("$ci\r"); }
        }

        public string CameraSN
        {
            get { return GetInfo("$sc\r"); }
        }

        public string PowerMeterSN
        {
            get { return GetInfo("$sp\r"); }
        }

        public string ID
        {
            get { return GetInfo("$id\r"); }
            set
            {
                SetInfo("$pi " + value);
            }
        }

        public string WL
        {
            get { return GetInfo("$rw\r"); }
            set
            {
                SetInfo("$pw " + value);
            }
        }

        public string BWBasis
        {
            get { return GetInfo("$gb\r"); }
            set
            {
                SetInfo("$pb " + value);
            }
        }
        
        public string FocalPlaneOffset
        {
            get { return GetInfo("$fo\r"); }
      }
        
        public string XOffset
        {
            get { return GetInfo("$xo\r"); }
        }

        public string YOffset
        {
            get { return GetInfo("$yo\r"); }
        }

        public void SetXYOffset(string x, string y)
        {
            SetInfo("$so " + x + " " + y);
        }

        public void SetPort(ISerialPort port)
        {
            _currentPort = port;
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Example: command "$bi\r" with reply "*over" gives "over". A reply without a leading '*'
        /// is logged and gives empty, and a read timeout is logged as BPCOMFAIL and also gives
        /// empty. With no port, or one that is not connected, nothing is sent and empty is
        /// returned.
        /// </summary>
        private string GetInfo(string cmd)
        {
            var info = string.Empty;

            if (_currentPort == null)
                return info;

            if (!_currentPort.IsConnected())
                return info;

            lock (synchLock)
            {
                _currentPort.ReadTimeout = 5000;


                // SerialPort.WriteLine appends the port's NewLine after the command's own carriage
                // return.
                _currentPort.WriteLine(cmd);
                try
                {
                    info = _currentPort.ReadLine();
                    if (info[0] != '*')
                    {
                        _error.Log(ErrorID.Generic, "BeamPeak device did not recognize the command with exception: " + info);
                        info = string.Empty;
                    }

                }
                catch (TimeoutException e)
                {
                    _error.Log( ErrorID.BPCOMFAIL, "Device Read Error: \"" + e.Message + "\"" );
                }

                return string.IsNullOrEmpty(info) ? info : info.Substring(1).Trim();
            }
        }

        private void SetInfo(string cmd)
        {
            if (_currentPort == null)
                return;

            // Rebuilds the command as the first token, the remaining space-separated tokens and a
            // carriage return, so "$so 1.5 -2" goes out as "$so 1.5 -2\r". The command needs at
            // least one space because the second token is always read.
            var subStrings = cmd.Split(' ');

            var parameter = " " + subStrings[1];
            for (int i = 2; i < subStrings.Length; i++)
                parameter += " " + subStrings[i];
            parameter += "\r";

            lock (synchLock)
            {
                _currentPort.ReadTimeout = 5000;

                _currentPort.WriteLine(subStrings[0] + parameter);
                try
                {
                    var response = _currentPort.ReadLine();
                    // Rejection is only logged and nothing is returned, so a failed set shows up
                    // only in the error log.
                    if (response[0] != '*')
                        _error.Log(ErrorID.Generic, "SetCommand: \"" + cmd + "\" failed with error: " + response);
                }
                catch (TimeoutException e)
                {
                    _error.Log( ErrorID.BPCOMFAIL, "Device Set Error: \"" + e.Message + "\"");
                }
            }
        }
        #endregion
    }


    
}

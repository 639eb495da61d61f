/*
 * Hands out ISerialPort objects by COM port name. Normally each call wraps a new
 * System.IO.Ports.SerialPort for that name; once SerialPort is assigned, every call wraps that one
 * injected port and ignores the name. The wrapper forwards to whichever port it holds and turns
 * closed-port and I/O failures into silent no-ops or a bare acknowledgement.
 */
using System.IO.Ports;

using BeamPeek.Interfaces.Hardware;

namespace BeamPeekHardware
{
    public class SerialPortInjector: IPortInjector
    {
        #region Member Class
        /// <summary>
        /// Each constructor sets only one of _realPort and _fakePort, and every member branches on
        /// which one is set.
        /// </summary>
        private class SerialPortWrapper: ISerialPort
        {
            #region Constructors

            public SerialPortWrapper(SerialPort port)
            {
                _realPort = port;
            }

            public SerialPortWrapper(ISerialPort port)
            {
                _fakePort = port;
            }
            #endregion

            #region ISerialPort Members

            public void Open()
            {
                if (_fakePort == null)
                    _realPort.Open();
                else
                    _fakePort.Open();
            }

            public void Close()
            {
                if (_fakePort == null)
                    _realPort.Close();
                else
                    _fakePort.Close();
            }

            public int ReadTimeout
            {
                get { return _fakePort == null ? _realPort.ReadTimeout : _fakePort.ReadTimeout; }
                set
                {
                    if (_fakePort == null)
                        _realPort.ReadTimeout = value;

                    if ( !IsConnected() )
                        return;

                    if (_fakePort == null)
                        _realPort.ReadTimeout = value;
                    else
                        _fakePort.ReadTimeout = value;
                }
            }

            /// <summary>
            /// True only for an open real port, so the port communicator's GetInfo returns empty
            /// for a wrapped injected port.
            /// </summary>
            public bool IsConnected()
            {
                return _fakePort == null && _realPort.IsOpen;
            }
            public string PortName
            {
                get { return _fakePort != null ? _fakePort.PortName : _realPort.PortName; }
            }

            /// <summary>
            /// Returns "*" when the real port is closed or an IOException occurs. Callers read that
            /// as an acknowledgement with no data: GetInfo turns it into an empty string and
            /// SetInfo treats it as success.
            /// </summary>
            public string ReadLine()
            {
                try
                {
                    if (_fakePort == null && _realPort.IsOpen)
                        return _realPort.ReadLine();
                    if (_fakePort != null)
                        return _fakePort.ReadLine();
                }
                catch (System.IO.IOException e)
                { }
                return "*";
            }

            /// <summary>
            /// Writes to a closed real port are dropped, and IOExceptions are swallowed.
            /// </summary>
            public void WriteLine(string line)
            {
				try
				{
					if (_fakePort == null)
					{
						if (_realPort.IsOpen)
							_realPort.WriteLine(line);
					}
					else
						_fakePort.WriteLine(line);
				}
				catch (System.IO.IOException e)
				{ }
            }
            #endregion

            #region Member Variables
            private readonly SerialPort _realPort;
            private readonly ISerialPort _fakePort;
            #endregion
        }
        #endregion

        public ISerialPort SerialPort { get; set; } = null;

        /// <summary>
        /// Returns a new wrapper on every call; without an injected port, each call also creates a
        /// new SerialPort that is not opened here.
        /// </summary>
        public ISerialPort GetPort(string name)
        {
	        if ( SerialPort == null)
		        return new SerialPortWrapper(new SerialPort(name));
	        return new SerialPortWrapper(SerialPort);
        }
    }
}

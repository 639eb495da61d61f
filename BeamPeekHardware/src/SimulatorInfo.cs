/*
 * Simulates a device whose serial port answers text commands using the fields of the owning
 * SimulatorInfo. WriteLine parses a command, reads or updates those fields, and stores one reply
 * that starts with "*". The next ReadLine returns that reply and clears it. Callers must therefore
 * write a command before each read. The port's open or closed state drives both InUse and
 * IsConnected.
 */
using System;
using BeamPeek.Interfaces.Hardware;
using System.Resources;
using BeamPeek.Interfaces.Common;

namespace BeamPeekHardware
{
    public class SimulatorInfo : IBPInfo
    {
        public SimulatorInfo()
        {
            // The port keeps a reference to this instance, so commands sent through Port read and
            // change the public fields below.
            _port = new FakeBPPort(this);
        }

        public string DisplayName 
        { 
            get 
            {
                // With the defaults, ID "BPSimulator" and SN "000000" give "BPSimulator #000000";
                // a null or empty ID gives just the serial.
                if (!string.IsNullOrEmpty(ID))
                {
                    return ID + " #" + SN;
                }
                return SN;
            } 
        }

        /// <summary>
        /// True only between Open and Close on the simulated port.
        /// </summary>
        public bool InUse { get { return _port.InUse; } }
        /// <summary>
        /// These public fields are the simulated device state: query commands read them, and the
        /// "$pi", "$pw", "$pb" and "$so" commands overwrite BeamPeekID, Wavelength, BWBasis and
        /// both offsets.
        /// </summary>
        public string BeamPeekSerial = "000000", CameraSerial = "BeamMaker", PMSerial = "12345", FocalPlaneOffset="69.5";
        public string BeamPeekID = "BPSimulator";
        public double BodyTemp = 26, CameraTemp=36;
        public string Wavelength = "660";
        public string BWBasis = "D4Sigma";
        public double XOffset = 3.5, YOffset = 2.5;

        public string SN { get { return BeamPeekSerial; } }
        public string ID { get { return BeamPeekID; } }

        public ISerialPort Port { get { return _port; } }
        private FakeBPPort _port;


        public class FakeBPPort : ISerialPort
        {
            public FakeBPPort(SimulatorInfo fakeInfo)
            {
                _sim = fakeInfo;
            }
            public bool InUse { get { return _state == PortState.OPEN; } }
            private enum PortState { OPEN,CLOSED};
            private PortState _state = PortState.CLOSED;

            public int ReadTimeout { get { return _timeout; } set { _timeout = value; } }

            public string PortName { get { return "COMX"; } }

            public void Close()
            {
                _state = PortState.CLOSED;                
            }

            public void Open()
            {
                _state = PortState.OPEN;
            }

            public string ReadLine()
            {

                // Each reply can be read only once, so a second ReadLine before another WriteLine
                // returns null.
                string ret = _response;
                _response = null;
                return ret;
            }

            public void WriteLine(string line)
            {
                string resp = "";
                // Split() with no arguments splits on whitespace, so parts[0] is the command and
                // any later parts are its arguments.
                string[] parts = line.Split();                
                switch (parts[0])
                {
                    case "$sn":
                        resp = _sim.SN == null ? "" : _sim.SN;                        
                        break;
                    case "$bi":
                        resp = string.Format("{0}",_sim.BodyTemp);
                        break;
                    case "$ci":
                        resp = string.Format("{0}", _sim.CameraTemp);
                        break;
                    case "$sc":
                        resp = _sim.CameraSerial == null ? "" : _sim.CameraSerial;                        
                        break;
                    case "$sp":
                        resp = _sim.PMSerial == null ? "" : _sim.PMSerial;                        
                        break;
                    case "$id":
                        resp = _sim.ID == null ? "" : _sim.ID;                        
                        break;
                    case "$pi":
                        // Setter commands need an argument in parts[1] and leave resp empty, so
                        // their reply is a bare "*".
                        _sim.BeamPeekID = parts[1];
                        break;
                    case "$rw":                        
                        resp = _sim.Wavelength == null ? "" : _sim.Wavelength;                        
                        break;
                    case "$pw":                        
                        _sim.Wavelength = parts[1];                        
                        break;
                    case "$gb":
                        resp = _sim.BWBasis == null ? "" : _sim.BWBasis;                        
                        break;
                    case "$pb":
                        _sim.BWBasis = parts[1];
                        break;

                    //Our Beam Maker offset and focus
                    case "$fo":
                        resp = _sim.FocalPlaneOffset == null ? "" : _sim.FocalPlaneOffset;
                        break;
                    case "$xo":
                        resp = string.Format("{0}", _sim.XOffset);
                        break;
                    case "$yo":
                        resp = string.Format("{0}", _sim.YOffset);
                        break;
                    case "$so":
                        // "$so 1.5 2" sets XOffset to 1.5 and YOffset to 2; both arguments must
                        // parse as doubles in the current culture.
                        _sim.XOffset = double.Parse(parts[1]);
                        _sim.YOffset = double.Parse(parts[2]);
                        break;
                    default:
                        // An unknown command throws before _response is assigned, so any earlier
                        // unread reply is kept.
                        throw new NotImplementedException("\"" + parts[0] +"\" is not handled.");
                }
                // A query reply is "*" followed by the value; for example, "$bi" with the default
                // body temperature gives "*26".
                _response = "*" + resp;
                    
            }

            public bool IsConnected()
            {
                return _state == PortState.CLOSED ? false:true;
            }

            int _timeout = 20;
            string _response;           

            SimulatorInfo _sim;
        }
    }






}

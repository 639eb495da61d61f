using System;
using BeamPeek.Interfaces.Hardware;

namespace BeamPeekHardware.Tests
{
    /// <summary>
    /// A serial port another program holds: opening it fails as it does on Windows.
    /// </summary>
    internal class BusyPort : ISerialPort
    {
        public int ReadTimeout { get; set; }
        public string PortName => TestRegistry.BusyPortName;
        public void Open() => throw new UnauthorizedAccessException("Access to the port '" + PortName + "' is denied.");
        public void Close() { }
        public string ReadLine() => null;
        public void WriteLine(string line) { }
        public bool IsConnected() => false;
    }

    /// <summary>
    /// An instrument whose body reports "warning" and whose camera reports "over"; every other
    /// command is accepted with an empty reply.
    /// </summary>
    internal class HotInstrumentPort : ISerialPort
    {
        private string _reply;
        private bool _open;

        public int ReadTimeout { get; set; }
        public string PortName => "COM9";
        public void Open() => _open = true;
        public void Close() => _open = false;
        public string ReadLine() => _reply;
        public bool IsConnected() => _open;

        public void WriteLine(string line)
        {
            _reply = line.StartsWith("$bi") ? "*warning" : line.StartsWith("$ci") ? "*over" : "*";
        }
    }
}

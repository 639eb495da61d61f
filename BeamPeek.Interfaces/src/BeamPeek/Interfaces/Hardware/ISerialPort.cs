/*
 * Abstracts a line-based serial port: open, close, read and write whole lines under a settable
 * read timeout, and query the connection.
 */
namespace BeamPeek.Interfaces.Hardware {
    public interface ISerialPort {
        void Open();
        void Close();
        
        int ReadTimeout { get; set; }
        string ReadLine();
        void WriteLine(string line);
        string PortName { get; }
        bool IsConnected();
    }
}

/*
 * Supplies serial ports through a settable SerialPort property and through GetPort, which returns
 * one by name.
 */
namespace BeamPeek.Interfaces.Hardware
{
    public interface IPortInjector {
        ISerialPort SerialPort { get; set; }
        ISerialPort GetPort(string name);
    }
}

/*
 * Describes one device entry, the item IBPEnumerator lists and Connect accepts: its port,
 * identifying strings, display name and in-use flag.
 */
using BeamPeek.Interfaces.Hardware;

namespace BeamPeek.Interfaces.Common {
    public interface IBPInfo {
        ISerialPort Port { get; }
        string SN { get; }
        string ID { get; }
        string DisplayName { get; }
        bool InUse { get; }
    }
}

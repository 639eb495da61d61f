/*
 * Minimal command channel: Connect takes an ID string and returns a bool, Write sends a command
 * string, and Read returns text.
 */
namespace BeamPeek.Interfaces.Hardware {
    public interface IBPComAPI {
        bool Connect(string ID);
        void Write(string cmd);
        string Read { get; }
    }
}

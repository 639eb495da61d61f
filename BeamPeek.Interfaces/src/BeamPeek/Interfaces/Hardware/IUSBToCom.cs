/*
 * Returns COM port names that match the given vid and pid strings.
 */
using System.Collections.Generic;

namespace BeamPeek.Interfaces.Hardware {
    public interface IUSBToCom {
        IList<string> GetComPorts(string vid, string pid);
    }
}

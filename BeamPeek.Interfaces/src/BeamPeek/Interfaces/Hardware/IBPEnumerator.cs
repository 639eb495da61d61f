/*
 * Returns the devices found as a list of IBPInfo entries.
 */
using System.Collections.Generic;
using BeamPeek.Interfaces.Common;

namespace BeamPeek.Interfaces.Hardware {
    public interface IBPEnumerator {
        IList<IBPInfo> Enumerate();
    }
}

/*
 * Callback for connection status changes; only the sender is passed, so the new status is not part
 * of the call.
 */
using BeamPeek.Interfaces.Hardware;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.Interfaces.Common {
    public interface IConnectionInitializerChange :  IServerChange, IUniqueKey {
        void ConnectionStatusChange(object sender);
    }
}

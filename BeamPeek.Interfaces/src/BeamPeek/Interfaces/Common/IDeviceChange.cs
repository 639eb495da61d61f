/*
 * Callbacks for device changes, one each for body temperature, camera temperature, connection and
 * ID, each passing only the sender.
 */
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.Interfaces.Common {
    public interface IDeviceChange : IServerChange, IUniqueKey {
        void BodyTempChanged(object sender);
        void CameraTempChanged(object sender);
        void ConnectionChanged(object sender);
        void IdChanged(object sender);
    }
}

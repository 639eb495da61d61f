/*
 * Relays the four device callbacks to four events, passing the sender on unchanged. A callback
 * whose event has no subscribers does nothing, and UniqueKey is a fresh GUID per instance.
 */
using BeamPeek.Interfaces;
using BeamPeek.Interfaces.Common;
using BeamPeek.Interfaces.Hardware;
using System;

namespace BeamPeekCommon.Routers {
    public class DeviceRouter : IDeviceChange {

        /// <summary>
        /// Each callback ending in Changed below raises the event ending in Change; for example,
        /// BodyTempChanged raises BodyTempChange.
        /// </summary>
        public event Events.Void_Object BodyTempChange;
        public event Events.Void_Object CameraTempChange;
        public event Events.Void_Object ConnectionChange;
        public event Events.Void_Object IdChange;

        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public void BodyTempChanged(object sender) {
            if (BodyTempChange != null) {
                BodyTempChange(sender);
            }
        }

        public void CameraTempChanged(object sender) {
            if (CameraTempChange != null) {
                CameraTempChange(sender);
            }
        }

        public void ConnectionChanged(object sender) {
            if (ConnectionChange != null) {
                ConnectionChange(sender);
            }
        }

        public void IdChanged(object sender) {
            if(IdChange != null) {
                IdChange(sender);
            }
        }
    }
}

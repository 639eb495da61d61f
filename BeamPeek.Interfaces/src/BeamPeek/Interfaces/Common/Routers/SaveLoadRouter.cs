/*
 * Relays the four save/load callbacks to four events, one per callback, passing the sender on
 * unchanged. A callback with no subscribers does nothing, and each router gets a fresh GUID as
 * UniqueKey.
 */
using BeamPeek.Interfaces.BeamPeek;
using System;

namespace BeamPeek.Interfaces.Common.Routers {
    public class SaveLoadRouter : ISaveLoadChange {

        /// <summary>
        /// Event names end in Change and their callbacks end in Changed, so SaveAvailabilityChanged
        /// raises SaveAvailabilityChange, and the other three pair up the same way.
        /// </summary>
        public event Events.Void_Object SaveAvailabilityChange;
        public event Events.Void_Object LoadAvailabilityChange;
        public event Events.Void_Object SaveLoadStatusChange;
        public event Events.Void_Object LoadBPInfoChange;

        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public void LoadBPInfoChanged(object sender) {
            if (LoadBPInfoChange != null) {
                LoadBPInfoChange(sender);
            }
        }

        public void SaveAvailabilityChanged(object sender) {
            if (SaveAvailabilityChange != null) {
                SaveAvailabilityChange(sender);
            }
        }

        public void LoadAvailabilityChanged(object sender) {
            if (LoadAvailabilityChange != null) {
                LoadAvailabilityChange(sender);
            }
        }

        public void SaveLoadStatusChanged(object sender) {
            if (SaveLoadStatusChange != null) {
                SaveLoadStatusChange(sender);
            }
        }
    }
}

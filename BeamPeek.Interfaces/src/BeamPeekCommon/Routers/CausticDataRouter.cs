/*
 * Relays the caustic data callbacks to events and does nothing when an event has no subscribers;
 * UniqueKey is a fresh GUID per instance.
 */
using BeamPeek.Interfaces;
using BeamPeek.Interfaces.Hardware;
using BeamPeek.Interfaces.ResultEngine;
using System;

namespace BeamPeekCommon.Routers {
    public class CausticDataRouter : ICausticDataChanged {

        /// <summary>
        /// The names don't pair up directly here: CausticPointsChanged raises DataChange, while
        /// LoadingDataChanged raises LoadingDataChange.
        /// </summary>
        public event Events.Void_Object DataChange;
        public event Events.Void_Object LoadingDataChange;

        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public void CausticPointsChanged(object sender) {
            if (DataChange != null) {
                DataChange(sender);
            }
        }

        public void LoadingDataChanged(object sender) {
            if (LoadingDataChange != null) {
                LoadingDataChange(sender);
            }
        }

    }
}

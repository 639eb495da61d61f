/*
 * Relays the run manager's three change callbacks to three events, passing the sender on unchanged
 * and doing nothing when an event has no subscribers; UniqueKey is a fresh GUID per instance.
 */
using BeamPeek.Interfaces;
using BeamPeek.Interfaces.ResultEngine;
using System;

namespace BeamPeekCommon.Routers {
    public class BeamPeekRunManagerRouter : IRunManagerChange {

        /// <summary>
        /// Each event is raised only by the callback with the same stem; for example,
        /// RunStatusChanged raises RunStatusChange.
        /// </summary>
        public event Events.Void_Object RunStatusChange;
        public event Events.Void_Object RunSequenceStateChange;
        public event Events.Void_Object RunFinishAvailableChange;

        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public void RunStatusChanged(object sender) {
            if (RunStatusChange != null) {
                RunStatusChange(sender);
            }
        }

        public void RunSequenceStateChanged(object sender) {
            if (RunSequenceStateChange != null) {
                RunSequenceStateChange(sender);
            }
        }

        public void RunFinishAvailableChanged(object sender) {
            if (RunFinishAvailableChange != null) {
                RunFinishAvailableChange(sender);
            }
        }
    }
}

/*
 * Relays frame capture status callbacks to the StatusChanged event; the interface marks
 * StatusChange OneWay, so a remote caller doesn't wait for the handlers.
 */
using BeamPeek.Interfaces;
using BeamPeek.Interfaces.ResultEngine;
using System;

namespace BeamPeekCommon.Routers {
    public class FrameCaptureChange : IFrameCaptureChange {
        public event Events.Void_Object StatusChanged;
        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public void StatusChange(object sender) {
            if (StatusChanged != null) {
                StatusChanged(sender);
            }
        }
    }
}

/*
 * Forwards FrameStatusChanged calls to the FrameStatusChange event and skips the call when nothing
 * is subscribed; each instance draws a new GUID for UniqueKey.
 */
using BeamPeek.Interfaces.ResultEngine;
using System;

namespace BeamPeek.Interfaces.Common.Routers {
    public class FrameAnalyzerChangeRouter : IFrameAnalyzerChange {

        public event Events.Void_Object FrameStatusChange;

        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public void FrameStatusChanged(object sender) {
            if (FrameStatusChange != null) {
                FrameStatusChange(sender);
            }
        }
    }
}

/*
 * Relays ErrorOccurred calls to the ErrorOccurrance event and skips the call when nothing is
 * subscribed; each instance draws its own GUID as UniqueKey.
 */
using BeamPeek.Interfaces;
using BeamPeek.Interfaces.Common;
using System;

namespace BeamPeekCommon.Routers {
    public class ErrorRouter : IErrorOccurred {

        public event Events.Void_Object ErrorOccurrance;
        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public void ErrorOccurred(object sender) {
            if (ErrorOccurrance != null) {
                ErrorOccurrance(sender);
            }
        }
    }
}

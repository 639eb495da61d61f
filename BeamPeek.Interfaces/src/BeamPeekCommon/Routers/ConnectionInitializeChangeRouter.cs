/*
 * Relays ConnectionStatusChange calls to the ConnectionInitializerChanged event, passing the
 * sender on and doing nothing without subscribers; UniqueKey is a fresh GUID per instance.
 */
using BeamPeek.Interfaces;
using BeamPeek.Interfaces.Common;
using System;

namespace BeamPeekCommon.Routers {
    public class ConnectionInitializeChangeRouter : IConnectionInitializerChange {

        public event Events.Void_Object ConnectionInitializerChanged;
        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public void ConnectionStatusChange(object sender) {
            if (ConnectionInitializerChanged != null) {
                ConnectionInitializerChanged(sender);
            }
        }
    }
}

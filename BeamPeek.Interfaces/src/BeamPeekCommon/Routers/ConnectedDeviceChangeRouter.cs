/*
 * Relays ConnectedDeviceChange calls to the ConnectedDeviceChanged event and skips the call when
 * nothing is subscribed; here the Change and Changed endings are swapped between callback and
 * event, unlike the other routers.
 */
using BeamPeek.Interfaces;
using BeamPeek.Interfaces.BeamPeek;
using System;

namespace BeamPeekCommon.Routers {
    public class ConnectedDeviceChangeRouter : IConnectedDeviceChange{
        public event Events.Void_Object ConnectedDeviceChanged;
        public string UniqueKey { get; } = Guid.NewGuid().ToString();

        public void ConnectedDeviceChange(object sender) {
            if (ConnectedDeviceChanged != null) {
                ConnectedDeviceChanged(sender);
            }
        }
    }
}

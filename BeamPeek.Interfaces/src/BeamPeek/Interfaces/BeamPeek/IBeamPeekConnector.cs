/*
 * Declares a connector that attaches to one device given as IBPInfo; Connect returns a bool, and
 * ConnectedDevice exposes the attached device afterwards.
 */
using BeamPeek.Interfaces.Common;
using EvsaLix.Configuration;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.Interfaces.BeamPeek {
    public enum ConnectorStates {
        BP_DEVICE_SN,
        BP_DEVICE_ID,
    }

    public interface IBeamPeekConnector : ISupportServerChange, IPersistent {
        bool Connect(IBPInfo info);
        void Disconnect();
        IBPInfo ConnectedDevice { get; }
    }
}

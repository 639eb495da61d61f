/*
 * Declares change callbacks for listeners; each adds IUniqueKey to IServerChange and passes only
 * the sender, so the new value is read back rather than taken from the call.
 */
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.Interfaces.BeamPeek {
    public interface IDamageCalculatorChange : IServerChange, IUniqueKey {
        void ZLimitChange(object sender);
    }
    
    public interface ISaveLoadChange : IServerChange, IUniqueKey {
        void SaveLoadStatusChanged(object sender);
        void SaveAvailabilityChanged(object sender);
        void LoadAvailabilityChanged(object sender);
        void LoadBPInfoChanged(object sender);
    }

    public interface IWavelengthConfigChange : IServerChange, IUniqueKey {
        void WavelengthChanged(object sender);
        void ConfigurationAvailableChanged(object sender);
    }

    /// <summary>
    /// IWavelengthConfigChange has a ConfigurationAvailableChanged with the same signature, so a
    /// class implementing both interfaces serves both with one public method unless it implements
    /// them explicitly.
    /// </summary>
    public interface IBeamwidthBasisChange : IServerChange, IUniqueKey {
        void BeamwidthBasisChanged(object sender);
        void ConfigurationAvailableChanged(object sender);
    }

    public interface IConnectedDeviceChange : IServerChange, IUniqueKey {
        void ConnectedDeviceChange(object sender);

    }
}

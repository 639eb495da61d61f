using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.Interfaces.BeamPeek {
    /// <summary>
    /// MULT_DEVICE and NO_DEVICE are both possible Initialize outcomes besides success and failure.
    /// </summary>
    public enum InitStatus {
        CONNECTED,
        CONNECTION_FAILED,
        MULT_DEVICE,
        NO_DEVICE,
    }

    public interface IConnectionInitializer : ISupportServerChange {
        InitStatus Initialize();
        InitStatus ConnectionStatus { get; }
    }
}

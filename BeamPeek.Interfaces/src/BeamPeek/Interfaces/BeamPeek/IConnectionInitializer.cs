using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.Interfaces.BeamPeek {
    /// <summary>
    /// TimedOut (several devices found) and NoConnection are both possible Initialize outcomes
    /// besides success and failure.
    /// </summary>
    public enum InitStatus {
        Connected,
        Failed,
        TimedOut,
        NoConnection,
    }

    public interface IConnectionInitializer : ISupportServerChange {
        InitStatus Initialize();
        InitStatus ConnectionStatus { get; }
    }
}

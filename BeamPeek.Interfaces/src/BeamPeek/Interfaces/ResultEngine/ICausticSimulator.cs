using System.Collections.Generic;
using Fenreria.TreePattern.Interfaces;
using System.Threading.Tasks;
using System.Threading;

namespace BeamPeek.Interfaces.ResultEngine {

    /// <summary>
    /// A run's status values; Aborted and ERROR are separate end states.
    /// </summary>
    public enum RunStatus {
        Ready,
        Busy,
        Finished,
        DataSourceUnavailable,
        Aborted,
        ERROR,
        // The UI's (005) spellings of the same states.
        Run = Busy,
        Running = Busy,
        ImagesPlaying = Busy,
        Stopped = Finished,
        NotRunning = Ready,
    }

    public enum RunSequenceState {
        None,
        ZLocation,
        ReachingPosition,
        // The UI's (005) spellings: the frame quality step follows the accepted position.
        FrameQuality = ReachingPosition,
        Idle = None,
    }

    /// <summary>
    /// StartRun is asynchronous and takes an optional cancellation token; AcceptedZLocation is null
    /// until a position has been accepted.
    /// </summary>
    public interface IBeamPeekRunManager : ISupportServerChange {
        Task StartRun(CancellationToken cancellationToken = default);
        void FinishRun();
        void AbortRun();

        RunStatus Status { get; }
        RunSequenceState SequenceState { get; }

        bool AcceptPosition(double zLocation);
        double? AcceptedZLocation { get; }
        bool FinishAvailable { get; }
        void Dispose();

        void AcceptCurrentFrame();
    }

    public interface IRunManagerChange : IServerChange, IUniqueKey {
        void RunStatusChanged(object sender);
        void RunSequenceStateChanged(object sender);
        void RunFinishAvailableChanged(object sender);
    }

    /// <summary>
    /// Caustic data is keyed by z location; SelectCausticData returns a bool.
    /// </summary>
    public interface ICausticDataManager : ISupportServerChange {
        void AddCausticData(double zLocation);
        void ClearCausticData();
        IReadOnlyList<double> ZLocations { get; }
        bool SelectCausticData(double zLocation);
        void ReloadCausticData();
        bool LoadingData { get; }
    }

    public interface ICausticDataChanged : IServerChange, IUniqueKey {
        void CausticPointsChanged(object sender);
        void LoadingDataChanged(object sender);
    }

    /// <summary>
    /// CaptureSingleFrame completes with a bool; the autoStop parameter defaults to false.
    /// </summary>
    public interface IFrameCapture : ISupportServerChange {
        Task<bool> CaptureSingleFrame();
        void Stop();
        void StartContinousCapture(bool autoStop = false);
        FrameCaptureStatus Status { get; }
        Fenreria.Interfaces.IFrame FrameCandidate { get; }
    }

    public enum FrameCaptureStatus {
        Off,
        Captured,
        Capturing,
        ContinuousCapture,
        // The UI's (005) spelling: a captured frame is available.
        AVAILABLE = Captured,
    }

    public interface IFrameCaptureChange : IServerChange, IUniqueKey {
        /// <summary>
        /// OneWay, so the caller does not wait for this call and gets back no exceptions from it.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        void StatusChange(object sender);
    }

    public interface IFrameAnalyzerChange : IServerChange, IUniqueKey {
        void FrameStatusChanged(object sender);
    }
}

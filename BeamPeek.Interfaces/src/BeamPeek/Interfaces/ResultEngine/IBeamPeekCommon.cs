using System;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.Interfaces.ResultEngine {
    /// <summary>
    /// Flags enum: OK is 0, so it means no flag is set; for example Saturated |
    /// ApertureOutsideFrame is 2 + 16 = 18. Test for OK with equality, not HasFlag.
    /// </summary>
    [Flags]
    public enum FrameStatus {
        OK = 0,
        Initializing = 1 << 0,
        Saturated = 1 << 1,
        Underfilled = 1 << 2,
        ApertureTooBig = 1 << 3,
        ApertureOutsideFrame = 1 << 4,
        Noisy = 1 << 5,
        NoAutoX = 1 << 6,
        // The UI's (005) spellings of the same flags.
        VALUE_UNKNOWN = Initializing,
        INVALID_FRAME_TOO_FULL = Saturated,
        INVALID_FRAME_TOO_DIM = Underfilled,
        INVALID_FRAME_TOO_BIG_POINTS = ApertureTooBig,
        INVALID_FRAME_DECENTER = ApertureOutsideFrame,
        INVALID_FRAME_TOO_SMALL_POINTS = Noisy,
        INVALID_FRAME_AUTOX = NoAutoX,
    }

    public interface IBPCurveFitAvailable : IServerChange, IUniqueKey {
        /// <summary>
        /// OneWay means a remoting caller does not wait for this call to finish and gets back no
        /// exceptions from it.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        void FitAvailable(bool available);
    }
}

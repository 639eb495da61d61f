using System;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.Interfaces.ResultEngine {
    /// <summary>
    /// Flags enum: GOOD is 0, so it means no flag is set; for example BRIGHT | MISALIGNED is 2 + 16
    /// = 18. Test for GOOD with equality, not HasFlag.
    /// </summary>
    [Flags]
    public enum FrameStatus {
        GOOD = 0,
        UNKNOWN = 1 << 0,
        BRIGHT = 1 << 1,
        DIM = 1 << 2,
        BIG = 1 << 3,
        MISALIGNED = 1 << 4,
        SMALL = 1 << 5,
        AUTOX_NOT_DONE = 1 << 6,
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

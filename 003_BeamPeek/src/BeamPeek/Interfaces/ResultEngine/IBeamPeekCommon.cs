using System;
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.Interfaces.ResultEngine {
    /// <summary>
    /// Flags enum: OK is 0, so it means no flag is set; for example Saturated | ApertureOutsideFrame is
    /// 2 + 16 = 18. Test for OK with equality, not HasFlag.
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

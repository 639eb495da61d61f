/*
 * Reports whether a curve fit is available; IBPCurveFitAvailable carries its changes as a bool.
 */
using Fenreria.TreePattern.Interfaces;

namespace BeamPeek.Interfaces.ResultEngine {
    public interface IBPCurveFitNotifier : ISupportServerChange {
        bool IsAvailable { get; }
    }
}

/*
 * Analyzes frames between Start and Stop and reports FrameStatus, a saturation percentage and
 * whether it is analyzing; Status is a flags value, so several conditions can be set at once.
 */
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.DataSource;

namespace BeamPeek.Interfaces.ResultEngine
{
    public interface IBeamPeekFrameAnalyzer : IFrameComputer, IReceiveFrames, IServerChange, IUniqueKey, ISupportServerChange {
        void Start();
        void Stop();

        FrameStatus Status { get; }

        double PercentSaturation { get; }
        bool AnalyzingFrames { get; }
    }
}

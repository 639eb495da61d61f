using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.Profiling.Client
{
    /// <summary>
    /// Told when the frame buffer (the sender) changes its number of frames or serves a new frame.
    /// </summary>
    public interface IFrameBufferChange : IServerChange
    {
        void BufferSizeChanged(object sender);

        void FrameServed(object sender);
    }

    /// <summary>
    /// Told when the number of frames a capture (the sender) delivers changes.
    /// </summary>
    public interface ICaptureChange : IServerChange
    {
        void NumFramesToProcessChanged(object sender);
    }

    /// <summary>
    /// Told when the rate frames come in at changes, in frames per second (0 when stopped).
    /// </summary>
    public interface ICaptureRateChange : IServerChange
    {
        void CaptureRateChanged(int framesPerSecond);
    }

    /// <summary>
    /// Told when the summing or averaging count of the frame processor (the sender) changes.
    /// </summary>
    public interface IProcessorChange : IServerChange
    {
        void SummingCountChanged(object sender);

        void AveragingCountChanged(object sender);
    }

    /// <summary>
    /// Told when the gamma of a camera (the sender) changes.
    /// </summary>
    public interface IGammaChange : IServerChange
    {
        void GammaChanged(object sender);
    }
}

/*
 * Carries the frame number a frame buffer's CurrentFrameChanged event reports as current.
 */
using EvsaLix.Extensions.ValueTypes;

namespace EvsaLix.Profiling
{
    public class FrameChangedEventArgs : AsyncEventArgs
    {
        public FrameChangedEventArgs(FrameNumber frameNumber) => FrameNumber = frameNumber;

        public FrameNumber FrameNumber { get; }
    }
}

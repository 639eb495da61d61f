/*
 * Carries the frame count a frame buffer reports through its count and capacity events.
 */
using EvsaLix.Extensions.ValueTypes;

namespace EvsaLix.Profiling
{
    public class BufferCountChangedEventArgs : AsyncEventArgs
    {
        public BufferCountChangedEventArgs(FrameCount bufferCount) => BufferCount = bufferCount;

        public FrameCount BufferCount { get; }
    }
}

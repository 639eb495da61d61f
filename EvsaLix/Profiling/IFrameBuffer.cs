/*
 * Declares a buffer of processed frames with a settable capacity, a current frame to step to, and
 * clearing. Count, capacity, current frame and clearing each raise their own asynchronous event.
 * Almost all members return tasks; GetCurrentFrame alone returns its frame directly.
 */
using System.Threading.Tasks;
using EvsaLix.Extensions.ValueTypes;

namespace EvsaLix.Profiling
{
    /// <summary>
    /// Keeps the latest processed frames and a current frame to step through them.
    /// </summary>
    public interface IFrameBuffer
    {
        event AsyncEventHandler<FrameChangedEventArgs> CurrentFrameChanged;

        event AsyncEventHandler<BufferCountChangedEventArgs> BufferCountChanged;

        event AsyncEventHandler<BufferCountChangedEventArgs> BufferCapacityChanged;

        event AsyncEventHandler<BufferClearedEventArgs> BufferClearChanged;

        Task<FrameNumber> GetCurrentFrameNumber();

        Task GoToFrame(FrameNumber frameNumber);

        Task<FrameCount> GetBufferCount();

        Task SetCapacity(FrameCount frameCount);

        Task<FrameCount> GetCapacity();

        /// <summary>
        /// Gives the frame to the delegate instead of returning it.
        /// </summary>
        Task AccessFrame(FrameNumber frameNumber, ProcessedDataHandlerDelegate processedDataHandler);

        Task AddFrame(IProcessedData frame);

        Task Clear();

        IProcessedData GetCurrentFrame();
    }
}

/*
 * Keeps the most recent processed frames, up to MaxFrames (50 unless changed), in a list ordered
 * oldest first, and tracks a 1-based current frame number. Adding past capacity disposes and
 * removes the oldest frames, and shrinking the capacity does the same; Clear disposes everything.
 * Changes are announced through async events whose handlers are awaited, except
 * BufferClearChanged, which is only invoked. The list is locked while it is modified or read by
 * index, and events are raised after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvsaLix.Profiling
{
    public class FrameBuffer
        : IFrameBuffer
    {
        /// <summary>
        /// Holds one frame; Dispose clears the reference, so a second call does nothing.
        /// </summary>
        private sealed class BufferedFrame : IDisposable
        {
            public BufferedFrame(IProcessedData frame) => Frame = frame;

            public IProcessedData? Frame;

            public void Dispose()
            {
                Frame?.Dispose();
                Frame = default;
            }
        }

        private const int DEFAULT_MAX_FRAMES = 50;
        /// <summary>
        /// Sentinel stored in _currentFrameIndex while no frame is current.
        /// </summary>
        private static readonly int EmptyFrameIndex = FrameNumber.Empty.Value - 1;

        private readonly List<BufferedFrame> _buffer = new List<BufferedFrame>();

        /// <summary>
        /// Holds a 1-based frame number rather than a list index: GetFrame subtracts 1 when
        /// reading.
        /// </summary>
        private int _currentFrameIndex = EmptyFrameIndex;

        protected int CurrentFrameNum
        {
            get => Math.Min(_currentFrameIndex, MaxFrames);
            private set
            {
                // Values are clamped to 1..MaxFrames; with an empty list the sentinel is stored
                // instead of the value.
                if (value < 1) value = 1;
                if (value > MaxFrames) value = MaxFrames;
                if (value == _currentFrameIndex) return;
                _currentFrameIndex = _buffer.Count == 0 ? EmptyFrameIndex : value;
            }
        }

        public int MaxFrames { get; private set; } = DEFAULT_MAX_FRAMES;

        public async Task AddFrame(IProcessedData frame)
        {
            var changed = true;
            lock (_buffer)
            {
                // When the list is full, removing the oldest before adding keeps the count
                // unchanged, so BufferCountChanged is skipped: at 50 of 50, one is removed and one
                // added, still 50; at 10 of 50 the count becomes 11 and the event fires.
                while (_buffer.Count >= MaxFrames)
                {
                    _buffer[0].Dispose();
                    _buffer.RemoveAt(0);
                    changed = false;
                }

                _buffer.Add(new BufferedFrame(frame));
                // A new frame always becomes the current one.
                _currentFrameIndex = _buffer.Count;
            }

            if (changed) await FireBufferCountChanged().ConfigureAwait(false);
            await FireCurrentFrameChanged().ConfigureAwait(false);
        }

        private IProcessedData? GetFrame(int frameNum)
        {
            var index = frameNum - 1;
            lock (_buffer)
            {
                // Numbers outside 1..Count yield null rather than throwing.
                return index < 0 || index >= _buffer.Count ? default : _buffer[index].Frame;
            }
        }

        public IProcessedData? GetCurrentFrame() => _currentFrameIndex == EmptyFrameIndex ? default : GetFrame(_currentFrameIndex);

        public async Task Clear()
        {
            // The count is taken before clearing so BufferCountChanged fires only if frames were
            // present.
            var originalCount = _buffer.Count;
            lock (_buffer)
            {
                _buffer.ForEach(b => b.Dispose());
                _buffer.Clear();
            }

            if (originalCount > 0) await FireBufferCountChanged().ConfigureAwait(false);

            if (_currentFrameIndex != EmptyFrameIndex) 
            {
                _currentFrameIndex = EmptyFrameIndex;
                await FireCurrentFrameChanged().ConfigureAwait(false);
            }

            BufferClearChanged?.Invoke(this, new BufferClearedEventArgs());
        }

        private async Task FireCurrentFrameChanged()
        {
            var frameNumber = CurrentFrameNum == EmptyFrameIndex ? FrameNumber.Empty : new FrameNumber(CurrentFrameNum);
            var sea = new FrameChangedEventArgs(frameNumber);
            CurrentFrameChanged?.Invoke(this, sea);
            await sea.WaitForHandlers(default).ConfigureAwait(false);
        }

        private async Task FireBufferCountChanged()
        {
            var sea = new BufferCountChangedEventArgs(new FrameCount(_buffer.Count));
            BufferCountChanged?.Invoke(this, sea);
            await sea.WaitForHandlers(default).ConfigureAwait(false);
        }

        private async Task FireBufferCapacityChanged()
        {
            var sea = new BufferCountChangedEventArgs(new FrameCount(MaxFrames));
            BufferCapacityChanged?.Invoke(this, sea);
            await sea.WaitForHandlers(default).ConfigureAwait(false);
        }

        #region IFrameBuffer

        public event AsyncEventHandler<FrameChangedEventArgs>? CurrentFrameChanged;

        public event AsyncEventHandler<BufferCountChangedEventArgs>? BufferCountChanged;

        public event AsyncEventHandler<BufferCountChangedEventArgs>? BufferCapacityChanged;

        public event AsyncEventHandler<BufferClearedEventArgs>? BufferClearChanged;

        #endregion IFrameBuffer

        #region IFrameBufferFrameControl

        public Task<FrameNumber> GetCurrentFrameNumber() =>
            Task.FromResult(new FrameNumber(CurrentFrameNum == EmptyFrameIndex ? 0 : CurrentFrameNum));

        public Task GoToFrame(FrameNumber frameNumber)
        {
            // Clamped to 1..Count; with an empty list any number ends at 0, the setter raises it
            // back to 1, then, because nothing is buffered, stores the sentinel.
            frameNumber = new FrameNumber(frameNumber.Value < 1 ? 1 : frameNumber.Value);
            frameNumber = new FrameNumber(frameNumber.Value > _buffer.Count ? _buffer.Count : frameNumber.Value);

            CurrentFrameNum = frameNumber.Value;
            return FireCurrentFrameChanged();
        }

        #endregion IFrameBufferFrameControl

        #region IFrameBufferCapacityControl

        public Task<FrameCount> GetBufferCount() => Task.FromResult(new FrameCount(_buffer.Count));

        public async Task SetCapacity(FrameCount frameCount)
        {
            // A capacity below 1 is raised to 1; an unchanged capacity returns without events.
            var frames = Math.Max(frameCount.Value, 1);
            if (frames == MaxFrames) return;
            MaxFrames = frames;
            // Evaluated before trimming, since afterwards Count no longer exceeds MaxFrames.
            var bufferReductionPerformed = _buffer.Count > MaxFrames;

            lock (_buffer) {
                while (_buffer.Count > MaxFrames) 
                {
                    _buffer[0].Dispose();
                    _buffer.RemoveAt(0);
                }
            }

            if (bufferReductionPerformed) 
            {
                // After trimming, the newest remaining frame becomes current: going from 50 frames
                // to capacity 20 disposes the 30 oldest and selects frame 20.
                CurrentFrameNum = _buffer.Count;
                await FireBufferCountChanged().ConfigureAwait(false);
            }

            await FireBufferCapacityChanged().ConfigureAwait(false);
        }

        public Task<FrameCount> GetCapacity() => Task.FromResult(new FrameCount(MaxFrames));

        #endregion IFrameBufferCapacityControl

        public async Task AccessFrame(FrameNumber frameNumber, ProcessedDataHandlerDelegate processedDataHandler)
        {
            var frame = GetFrame(frameNumber.Value);
            // For a number outside the buffer the handler receives null.
            await processedDataHandler(frame).ConfigureAwait(false);
        }
    }
}

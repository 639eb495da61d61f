/*
 * Saves and restores a frame buffer's capacity as the single state entry "BufferCapacity", under
 * the persistence key "FrameBuffer"; the frames themselves are not saved.
 */
using System;
using System.Threading.Tasks;
using EvsaLix.Configuration;

namespace EvsaLix.Profiling
{
    [PersistentStateKey("FrameBuffer")]
    public class FrameBufferPersister : IAsyncPersistent
    {
        private readonly IFrameBuffer _frameBuffer;
        public FrameBufferPersister(IFrameBuffer frameBuffer)
        {
            _frameBuffer = frameBuffer ?? throw new ArgumentNullException(nameof(frameBuffer));
        }

        public async Task<IPersistentStateDictionary> GetStateAsync()
        {
            var result = new PersistentStateDictionary();
            result.Add("BufferCapacity", await _frameBuffer.GetCapacity().ConfigureAwait(false));
            return result;
        }

        public async Task SetStateAsync(IPersistentStateDictionary state)
        {
            // Without a usable BufferCapacity entry the buffer keeps its current capacity;
            // otherwise SetCapacity applies it, raising values below 1 to 1 and trimming the
            // oldest frames if needed.
            if (!state.TryGetValue("BufferCapacity", out FrameCount capacity)) return;
            await _frameBuffer.SetCapacity(capacity).ConfigureAwait(false);
        }
    }
}

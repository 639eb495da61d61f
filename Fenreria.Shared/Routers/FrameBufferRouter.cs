using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Profiling.Client;
using Fenreria.TreePattern;

namespace Fenreria.Shared.Routers
{
    /// <summary>
    /// Raises each frame buffer change as an event; the buffer is the sender.
    /// </summary>
    public class FrameBufferRouter : SingletonRefObject, IFrameBufferChange
    {
        public event Void_Object BufferSizeChange;

        public event Void_Object FrameServe;

        public void BufferSizeChanged(object sender) => BufferSizeChange?.Invoke(sender);

        public void FrameServed(object sender) => FrameServe?.Invoke(sender);
    }
}

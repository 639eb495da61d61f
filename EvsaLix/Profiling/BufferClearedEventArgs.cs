/*
 * Carries no data; it marks a frame buffer being cleared.
 */
namespace EvsaLix.Profiling
{
    public class BufferClearedEventArgs : AsyncEventArgs
    {
    }
}

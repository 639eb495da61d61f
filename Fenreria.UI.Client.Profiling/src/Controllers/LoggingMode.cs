/*
 * Logging modes: off, continuous, or bounded by a frame count or by time.
 */
namespace Fenreria.UI.Client.Controllers
{
    public enum LoggingMode
    {
        Disabled,
        Continuous,
        Frames,
        Time
    }
}

/*
 * Trigger state: off, input trigger, or output trigger.
 */
namespace Fenreria.UI.Client.Controllers
{
    public enum TriggerMode
    {
        Off,
        In,
        Out,
    }
}

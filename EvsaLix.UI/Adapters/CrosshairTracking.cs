// Namespace EvsaLix, not EvsaLix.UI.Adapters: the display adapters of this library see it, while
// the client's adapters, which import EvsaLix.UI.Adapters, keep the result engine's enum of the
// same name without an ambiguity.
namespace EvsaLix
{
    /// <summary>
    /// How a display adapter's cursor is placed; Off means it is not shown.
    /// </summary>
    public enum CrosshairTracking
    {
        Off,
        Manual,
        MaximumMaster,
    }
}

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// How a crosshair or cursor is placed; Off means it is not shown.
    /// </summary>
    public enum CrosshairTracking
    {
        Off,
        Manual,
        MaximumMaster,
    }
}

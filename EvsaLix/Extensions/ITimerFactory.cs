namespace EvsaLix.Extensions
{
    /// <summary>
    /// Creates timers, so that code driven by time can be given a timer it does not own.
    /// </summary>
    public interface ITimerFactory
    {
        ITimer CreateTimer();
    }
}

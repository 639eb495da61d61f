namespace EvsaLix.Extensions
{
    /// <summary>
    /// Creates timers that tick on thread-pool threads.
    /// </summary>
    public sealed class TimerFactory : ITimerFactory
    {
        public ITimer CreateTimer() => new ThreadPoolTimer();
    }
}

using System;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// A timer that raises <see cref="Tick"/> after a due time and then at every period until it is
    /// disposed.
    /// </summary>
    public interface ITimer : IDisposable
    {
        event EventHandler<TimerEventArgs> Tick;

        void TickAtInterval(TimeSpan dueTime, TimeSpan period);
    }
}

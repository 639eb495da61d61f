using System;
using System.Threading;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// <see cref="ITimer"/> over <see cref="Timer"/>; ticks run on thread-pool threads.
    /// </summary>
    public sealed class ThreadPoolTimer : ITimer
    {
        private readonly Timer _timer;

        public ThreadPoolTimer()
        {
            // Created stopped (infinite due time and period), so nothing ticks until
            // TickAtInterval is called.
            _timer = new Timer(_ => Tick?.Invoke(this, new TimerEventArgs()), null, Timeout.Infinite, Timeout.Infinite);
        }

        public event EventHandler<TimerEventArgs> Tick;

        /// <summary>
        /// A tick's handler can overlap the next tick when it runs longer than the period.
        /// </summary>
        public void TickAtInterval(TimeSpan dueTime, TimeSpan period) => _timer.Change(dueTime, period);

        public void Dispose() => _timer.Dispose();
    }
}

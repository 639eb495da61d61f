/*
 * Counts events and turns them into per-second rates over one-, three- and five-second windows,
 * driven by a one-second timer that the counter owns and disposes. Increment and the timer
 * callback share the counters under one lock. On each tick the callback snapshots and resets the
 * windows that are due, updates the rate properties and raises RateChanged.
 */
using EvsaLix.Extensions;
using System;

namespace EvsaLix.Profiling
{
    public class RateCounter : DisposableBase
    {
        private static readonly TimeSpan TickInterval = TimeSpan.FromSeconds ( 1 );
        private readonly object _lock = new object ();
        private uint _fiveSecondCount;
        private uint _oneSecondCount;
        private uint _threeSecondCount;
        private uint _tickCount;

        public RateCounter ( ITimerFactory timerFactory )
        {
            var timer = timerFactory.CreateTimer ().DisposeWith ( this );
            timer.Tick += WhenTimerTicks;
            timer.TickAtInterval ( TickInterval, TickInterval );
        }

        public double OneSecondRate { get; private set; }
        public double ThreeSecondRate { get; private set; }
        public double FiveSecondRate { get; private set; }

        public event EventHandler<RateChangeEventArgs>? RateChanged;

        public void Increment ()
        {
            lock ( _lock )
            {
                _oneSecondCount++;
                _threeSecondCount++;
                _fiveSecondCount++;
            }
        }

        private void WhenTimerTicks ( object? sender, TimerEventArgs e )
        {
            uint oneSecondCount;
            uint? threeSecondCount = null;
            uint? fiveSecondCount = null;

            lock ( _lock )
            {
                // _tickCount cycles 1 to 5: the one-second count is taken every tick, the
                // three-second count at tick 3 and the five-second count at tick 5, where the
                // cycle restarts. Because _threeSecondCount is also cleared at tick 5, the
                // three-second window always covers ticks 1 to 3 of a cycle; counts of 4, 2 and 6
                // in those seconds give ThreeSecondRate 12 / 3.0 = 4.
                _tickCount++;
                oneSecondCount = _oneSecondCount;
                _oneSecondCount = 0;

                if ( _tickCount == 3 )
                {
                    threeSecondCount = _threeSecondCount;
                    _threeSecondCount = 0;
                }

                if ( _tickCount == 5 )
                {
                    fiveSecondCount = _fiveSecondCount;
                    _fiveSecondCount = 0;
                    _threeSecondCount = 0;
                    _tickCount = 0;
                }
            }

            // Rates for windows not due on this tick keep their last value, so the event always
            // carries the latest figure for all three windows.
            OneSecondRate = oneSecondCount;
            if ( threeSecondCount != null )
            {
                ThreeSecondRate = threeSecondCount.Value / 3.0;
            }

            if ( fiveSecondCount != null )
            {
                FiveSecondRate = fiveSecondCount.Value / 5.0;
            }

            try
            {
                RateChanged?.Invoke ( this, new RateChangeEventArgs ( new Rate ( OneSecondRate, ThreeSecondRate, FiveSecondRate ) ) );
            }
            catch
            {
                // Ignore subscribers of rate changes
            }
        }
    }
}

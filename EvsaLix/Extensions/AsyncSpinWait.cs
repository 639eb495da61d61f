using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace EvsaLix.Extensions
{
    public static class AsyncSpinWait
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(10);

        /// <summary>
        /// Completes when the condition holds, or when the timeout (none if not given) has passed;
        /// a timeout does not throw.
        /// </summary>
        public static async Task SpinUntil(Func<bool> condition, TimeSpan? timeout = null)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (timeout.HasValue && watch.Elapsed >= timeout.Value)
                {
                    return;
                }

                await Task.Delay(PollInterval).ConfigureAwait(false);
            }
        }
    }
}

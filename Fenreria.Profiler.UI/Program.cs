namespace Fenreria.Profiler.UI
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;

    using EvsaLix.Composition;
    using EvsaLix.UI;

    /// <summary>
    /// The profiler's start: one copy at a time, the host built by <see cref="ProfilerCompositionHostBuilder"/>.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            try
            {
                // The named lock is held for the whole host run, so a second copy is refused.
                using var singleInstance = new SingleInstanceApplication("Fenreria.Profiler.Instance");
                if (!singleInstance.Lock())
                {
                    var thisProcess = Process.GetCurrentProcess();
                    var otherProcess = Process.GetProcessesByName(thisProcess.ProcessName).FirstOrDefault(p => p.Id != thisProcess.Id);
                    otherProcess?.BringToFront();
                    // Exit code 2: another instance already holds the lock.
                    return 2;
                }

                return await ProcessHost.RunHostAsync(args, ProfilerCompositionHostBuilder.HostName, hostBuilder =>
                {
                    hostBuilder.BuildProfilerShell()
                        .Build();
                }).ConfigureAwait(false);
            }
            finally
            {
                DispatcherTaskScheduler.DisposeDefaultScheduler();
            }
        }
    }
}

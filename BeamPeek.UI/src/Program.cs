/*
 * Entry point that lets only one copy of the application run. If the named instance lock is
 * already held, it brings another process with the same process name to the front and exits with
 * code 2; otherwise it runs the host, which builds the shell, and returns the host's exit code.
 * The default dispatcher scheduler is disposed on every exit path, including exceptions.
 */
namespace BeamPeek.UI
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;

    using EvsaLix.Composition;
    using EvsaLix.Extensions;
    using EvsaLix.UI;
    using EvsaLix.UI.BeamDisplay;
    using EvsaLix.UI.Shell.DevExpress;
    using BeamPeek.UI.Composition;

    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            try
            {
                // The using declaration keeps the lock for all of Main, including the awaited host
                // run, and releases it when Main returns.
                using var singleInstance = new SingleInstanceApplication("Fenreria.BeamPeek.Instance");
                if (!singleInstance.Lock())
                {
                    var thisProcess = Process.GetCurrentProcess();
                    // GetProcessesByName includes this process too, so it is excluded by id; if no
                    // other match is found, nothing is brought forward.
                    var otherProcess = Process.GetProcessesByName(thisProcess.ProcessName).FirstOrDefault(p => p.Id != thisProcess.Id);
                    otherProcess?.BringToFront();
                    return 2;
                }

                return await ProcessHost.RunHostAsync(args, "BeamPeek", hostBuilder =>
                {
                    hostBuilder.BuildBeamPeekShell()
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

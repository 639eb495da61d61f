/*
 * Starts DriverManager.exe as a child process in one of two ways. The silent way waits for the
 * process to finish and returns its exit code. The visible way only waits until the process is
 * ready for input. Both public methods build the same argument list, with "-u" for an upgrade and
 * each series name added as it is. They pass that list to LaunchDriverManager, which finds the
 * executable through RegistryHelper and otherwise looks next to this assembly. Each step is logged
 * through Program.WriteToLog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Fenreria.DriverManager
{
    public class Launcher
    {
        private const string DRIVER_MANAGER_EXE_NAME = "DriverManager.exe";

        public int LaunchSilent(bool performUpgrade, IList<string> seriesToInstall = null)
        {
            Program.WriteToLog("Will start driver manager silently");
            // "-s" always comes first, so a silent run sends at least this one argument.
            var args = new List<string> {"-s"};
            if (performUpgrade)
            {
                Program.WriteToLog("Will tell driver manager to upgrade drivers");
                args.Add("-u");
            }

            // A null list becomes an empty one, so the loop below adds nothing.
            seriesToInstall = seriesToInstall ?? new List<string>();
            foreach (var series in seriesToInstall)
            {
                Program.WriteToLog($"Will tell driver manager to install {series}");
                args.Add(series);
            }

            // wait for the process to end so that the exit code is accurate
            var process = LaunchDriverManager(args);
            // The wait is capped at ten minutes (600000 ms), and the exit code is read right after
            // it.
            process.WaitForExit((int) TimeSpan.FromMinutes(10).TotalMilliseconds);
            Program.WriteToLog($"Driver manager returned {process.ExitCode}");
            return process.ExitCode;
        }

        public void Launch(bool performUpgrade, IList<string> seriesToInstall = null)
        {
            Program.WriteToLog("Will launch driver manager");
            var args = new List<string>();
            if (performUpgrade)
            {
                Program.WriteToLog("Will tell driver manager to upgrade drivers");
                args.Add("-u");
            }

            seriesToInstall = seriesToInstall ?? new List<string>();
            foreach (var series in seriesToInstall)
            {
                Program.WriteToLog($"Will tell driver manager to install {series}");
                args.Add(series);
            }

            var process = LaunchDriverManager(args);
            // Waits at most 20 seconds (20000 ms) for the new process to become idle for input,
            // and never waits for it to exit.
            process.WaitForInputIdle((int) TimeSpan.FromSeconds(20).TotalMilliseconds);
        }

        /// <summary>
        /// Resolves the folder, checks that the executable is there, and starts it with the joined
        /// arguments.
        /// </summary>
        private Process LaunchDriverManager(IList<string> args)
        {
            // first see if we can get it from the registry, that is the approved way
            var driverManagerPath = RegistryHelper.FindDriverManagerRoot()
                                    // otherwise, go in relative to this file, that is a last resort
                                    // but we should ALWAYS be found in the registry because we are in the same installer
                                    ?? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
            var driverManagerExe = Path.Combine(driverManagerPath, DRIVER_MANAGER_EXE_NAME);
            if (!File.Exists(driverManagerExe))
            {
                // Main catches this and maps it to exit code -2.
                throw new InvalidOperationException("The driver manager application could not be found.");
            }

            Program.WriteToLog($"Starting driver manager at {driverManagerExe} with arguments ({string.Join(";", args)})");
            // Arguments are joined with single spaces and no quoting, so ["-s","-u","X"] becomes
            // "-s -u X". A Win32Exception from starting the process makes Main return -1.
            return Process.Start(driverManagerExe, string.Join(" ", args));
        }
    }
}

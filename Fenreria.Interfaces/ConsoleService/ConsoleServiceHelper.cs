using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// Restarts the console service: its program, found through the registry value Root of
    /// HKLM\Software\Fenreria\ConsoleService, is run elevated with "--restart" (as 012's driver
    /// manager does).
    /// </summary>
    public static class ConsoleServiceHelper
    {
        private const string ConsoleServiceExe = "Fenreria.ConsoleService.exe";
        private const string ConsoleRegistryNode = @"Software\Fenreria\ConsoleService";
        private const string RootRegistryValueName = "Root";

        /// <summary>
        /// Throws FileNotFoundException when the service is not installed; gives the status once
        /// the restart ended (or 45 s passed).
        /// </summary>
        public static ConsoleServiceStatus RestartConsoleService()
        {
            return RunConsoleService("--restart");
        }

        /// <summary>
        /// Installs, starts, stops or uninstalls the service through its program (run elevated
        /// with --install, --start, --stop or --uninstall, as --restart); the status once done.
        /// </summary>
        public static ConsoleServiceStatus InstallConsoleService() => RunConsoleService("--install");

        public static ConsoleServiceStatus StartConsoleService() => RunConsoleService("--start");

        public static ConsoleServiceStatus StopConsoleService() => RunConsoleService("--stop");

        public static ConsoleServiceStatus UninstallConsoleService() => RunConsoleService("--uninstall");

        private static ConsoleServiceStatus RunConsoleService(string arguments)
        {
            var path = FindConsoleServicePath();
            if (path == null)
                throw new FileNotFoundException("The console service could not be found", ConsoleServiceExe);

            using (var process = new Process())
            {
                process.StartInfo.FileName = path;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.Verb = "runas";
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                process.WaitForExit((int)TimeSpan.FromSeconds(45).TotalMilliseconds);
            }

            return GetStatus();
        }

        /// <summary>
        /// Installed when its program is where the registry says; running when a process of that
        /// program runs.
        /// </summary>
        internal static ConsoleServiceStatus GetStatus()
        {
            var path = FindConsoleServicePath();
            var running = path != null && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ConsoleServiceExe)).Any();
            return new ConsoleServiceStatus(path, running);
        }

        private static string FindConsoleServicePath()
        {
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var consoleKey = localMachine.OpenSubKey(ConsoleRegistryNode))
            {
                var root = consoleKey?.GetValue(RootRegistryValueName, null) as string;
                if (root == null)
                    return null;

                var path = Path.Combine(root, ConsoleServiceExe);
                return File.Exists(path) ? path : null;
            }
        }
    }
}

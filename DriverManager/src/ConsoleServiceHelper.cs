/*
 * Starts the console service executable elevated and with a restart argument, after finding its
 * install folder in a registry value under the 64-bit local-machine view. RestartConsoleService
 * gets the path from GetConsoleServicePath. That method reads the folder through
 * FindConsoleServicePath, adds the executable name, and throws FileNotFoundException when either
 * the value or the file is missing.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

namespace DriverManager
{
    public static class ConsoleServiceHelper
    {
        private const string FENRERIA_CONSOLESERVICE_EXE = "Fenreria.ConsoleService.exe";
        private const string RESTART_ARGUMENTS = "--restart";
        public const string CONSOLE_REGISTRY_NODE = @"Software\Fenreria\ConsoleService";
        public const string ROOT_REGISTRY_VALUE_NAME = "Root";

        public static void RestartConsoleService()
        {
            using (var process = new Process())
            {
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.FileName = GetConsoleServicePath();
                process.StartInfo.Arguments = RESTART_ARGUMENTS;
                process.StartInfo.UseShellExecute = true;
                // The runas verb asks the shell for elevation, which only works because
                // UseShellExecute is true.
                process.StartInfo.Verb = "runas";
                process.StartInfo.CreateNoWindow = true;
                process.Start();
                // Waits at most 45 seconds (45,000 ms); on timeout the false return is ignored and
                // the started process keeps running.
                process.WaitForExit((int)TimeSpan.FromSeconds(45.0).TotalMilliseconds);
            }
        }

        private static string FindConsoleServicePath()
        {
            // Opening the 64-bit view explicitly makes a 32-bit process read the same key as a
            // 64-bit one, not a redirected copy.
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var consoleKey = localMachine.OpenSubKey(CONSOLE_REGISTRY_NODE))
            {
                if (consoleKey != null)
                    return consoleKey.GetValue(ROOT_REGISTRY_VALUE_NAME, null) as string;
            }

            return null;
        }

        private static string GetConsoleServicePath()
        {
            var installDir = FindConsoleServicePath();
            if (installDir == null)
                throw new FileNotFoundException("The console service could not be found");

            var filePath = Path.Combine(installDir, FENRERIA_CONSOLESERVICE_EXE);
            if (!File.Exists(filePath))
                throw new FileNotFoundException("The console service could not be found");

            return filePath;
        }
    }
}

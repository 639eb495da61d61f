/*
 * Installs the bundled MSI silently through msiexec, choosing a 64-bit or 32-bit package by the
 * OS. An optional first argument names a folder for a verbose install log. The installer's
 * standard output is echoed to the console, and its exit code becomes this program's exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PowerMeterSetup
{
    class Program
    {
        static int Main(string[] args)
        {
            string logDir = args.FirstOrDefault();

            var assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The first file whose name contains 64 is taken, or 86 on a 32-bit OS; with no match,
            // msi is null.
            var msi = Environment.Is64BitOperatingSystem
                ? Directory
                    .GetFiles(assemblyDir, "*64*")
                    .FirstOrDefault()
                : Directory
                    .GetFiles(assemblyDir, "*86*")
                    .FirstOrDefault();

            // Silent install arguments (quiet, no UI).
            var arguments = $"/i \"{msi}\" /quiet";

            // Log file
            var logFileName = $"{Path.GetFileNameWithoutExtension(assemblyDir)}-{DateTime.Now:yyyyMMdd-HHmmss}.txt";
            // GetFileNameWithoutExtension on a directory path yields its last segment, so the log
            // is named after the setup folder plus a local timestamp.
            var logPath = string.IsNullOrEmpty(logDir) ? null : Path.Combine(logDir, logFileName);
            if (!string.IsNullOrEmpty(logPath))
            {
                arguments += $" /l*v \"{logPath}\"";
            }

            try
            {
                Console.WriteLine($"Starting installation with arguments \"{arguments}\"");

                // RedirectStandardOutput only works with UseShellExecute set to false.
                var startInfo = new ProcessStartInfo("msiexec")
                {
                    Arguments = arguments,
                    WorkingDirectory = assemblyDir,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };

                var process = new Process
                {
                    StartInfo = startInfo
                };

                process.OutputDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        Console.WriteLine(e.Data);
                    }
                };
                process.Start();
                // Asynchronous reading can begin only after Start, and the handler is attached
                // before it.
                process.BeginOutputReadLine();
                process.WaitForExit();
                return process.ExitCode;
            }
            catch (Exception exception)
            {
                Console.WriteLine($"Installation failed: {exception}");
                // Rethrowing ends the program with the exception after logging, rather than
                // returning an exit code.
                throw;
            }
        }
    }
}

/*
 * Runs a silent eBUS SDK installer chosen from the executable's own folder by OS bitness, echoes
 * its console output, and waits for it to finish. After that, if a license file sits beside the
 * executable, it is copied into the SDK license folder, and on 64-bit Windows also into the x86
 * one. The installer's exit code becomes this program's exit code; any exception is printed and
 * rethrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PleoraSetup
{
    internal class Program
    {
        private const string LICENSE_86_DIRECTORY = @"C:\Program Files (x86)\Pleora Technologies Inc\eBUS SDK\Licenses\";
        private const string LICENSE_DIRECTORY = @"C:\Program Files\Pleora Technologies Inc\eBUS SDK\Licenses\";
        private const string LICENSE_FILE_NAME = "Mivelin2.lic";

        private static int Main(string[] args)
        {
            //Expect only one argument for the root name of the log file.
            string logFilenameRoot = args.FirstOrDefault();

            string workingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The first file whose name contains the bitness tag wins; with no match,
            // installerPath is null.
            string installerPath = Environment.Is64BitOperatingSystem ? Directory.GetFiles(workingDirectory, "*64-bit*").FirstOrDefault() : Directory.GetFiles(workingDirectory, "*32-bit*").FirstOrDefault();

            string arguments = @"/S /v/qn /v""EBUSUNIVERSALPROFORETHERNET=1"" /v""EBUSUNIVERSALPROFORUSB3VISION=0""";

            // The name is the working folder's last segment plus a timestamp, e.g. folder "Setup"
            // gives "Setup-yyyyMMdd-HHmmss.txt".
            string logFileName = $"{Path.GetFileNameWithoutExtension(workingDirectory)}-{DateTime.Now:yyyyMMdd-HHmmss}.txt";
            // A missing or empty first argument turns logging off; otherwise that argument is the
            // log directory.
            string logFile = string.IsNullOrEmpty(logFilenameRoot) ? null : Path.Combine(logFilenameRoot, logFileName);
            if (!string.IsNullOrEmpty(logFile))
            {
                // The escaped inner quotes keep a log path that contains spaces together as one
                // value.
                arguments += $@" /v""/l*v \""{logFile}\""""";
            }

            try
            {
                Console.WriteLine($"Starting installation of {installerPath} with arguments \"{arguments}\"");

                var startInfo = new ProcessStartInfo(installerPath)
                {
                    Arguments = arguments,
                    WorkingDirectory = workingDirectory,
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
                        Console.WriteLine(e.Data);
                };

                process.Start();
                // Output events fire only after this call, and the redirect itself requires
                // UseShellExecute to be false.
                process.BeginOutputReadLine();
                process.WaitForExit();

                string licenseFilePath = Path.Combine(workingDirectory, LICENSE_FILE_NAME);
                // The license is copied once the installer exits, whatever its exit code.
                if (File.Exists(licenseFilePath))
                {
                    Console.WriteLine($"Found license at {licenseFilePath}");
                    if (!Directory.Exists(LICENSE_DIRECTORY))
                    {
                        Directory.CreateDirectory(LICENSE_DIRECTORY);
                    }
                    string outputPath = Path.Combine(LICENSE_DIRECTORY, Path.GetFileName(licenseFilePath));
                    Console.WriteLine($"Copying license to {outputPath}");
                    // Overwrite is on, so an existing license is replaced.
                    File.Copy(licenseFilePath, outputPath, true);

                    if (Environment.Is64BitOperatingSystem)
                    {
                        if (!Directory.Exists(LICENSE_86_DIRECTORY))
                        {
                            Directory.CreateDirectory(LICENSE_86_DIRECTORY);
                        }
                        outputPath = Path.Combine(LICENSE_86_DIRECTORY, Path.GetFileName(licenseFilePath));
                        Console.WriteLine($"Copying license to {outputPath}");
                        File.Copy(licenseFilePath, outputPath, true);
                    }
                }

                // A failed copy throws before this line, so the exit code is returned only when
                // every step succeeded.
                return process.ExitCode;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Installation failed: {ex}");
                throw;
            }
        }
    }
}

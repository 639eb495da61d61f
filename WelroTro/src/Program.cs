/*
 * Runs an installer package found next to this executable through msiexec, picking the file whose
 * name contains 64 or 86 to match the operating system's bitness. An optional first argument names
 * a directory for a verbose msiexec log. The child's output is echoed to the console and its exit
 * code becomes this program's exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WelroTro
{
  class Program
  {
    /// <summary>
    /// {0} receives the package path; /qb installs with a basic interface and /i names the package.
    /// </summary>
    const string INSTALL_ARGUMENTS = "/qb /i \"{0}\" ADDLOCAL=MELREMEX1394Drivers,MELREMEXUsbDriver,MELREMEXGigEDriver,Executables USINGFIREWIRE=1 PGRCAM_DRIVER=1 FIREPRO_DRIVER=1 USINGUSB=1 PGRUSB_DRIVER=1 DISABLE_IDLESTATE=1 USINGGIGE=1 PGRGIGE_DRIVER=1";

    static int Main(string[] args)
    {
      string logDir = args.FirstOrDefault(); // optional log directory argument

      // get directory of the setup executable
      string dirPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

      // path to the FlyCapture msi
      string msiPath;
      if (Environment.Is64BitOperatingSystem)
      {
        // Any file type matches; if nothing matches, msiPath is null and {0} formats as empty.
        msiPath = Directory.GetFiles(dirPath, "*64*").FirstOrDefault();
      }
      else
      {
        msiPath = Directory.GetFiles(dirPath, "*86*").FirstOrDefault();
      }

      string arguments = string.Format(INSTALL_ARGUMENTS, msiPath);

      // enable logging using msi
      string logName = string.Format("{0}-{1:yyyyMMdd-HHmmss}.txt", Path.GetFileNameWithoutExtension(msiPath), DateTime.Now);
      string logPath = logDir == null ? null : Path.Combine(logDir, logName);

      // An empty first argument still passes, because Path.Combine then returns just the file
      // name.
      if (!string.IsNullOrEmpty(logPath))
      {
        arguments += " /l*v \"" + logPath + "\"";
      }

      Console.WriteLine("Starting installation with arguments \"" + arguments + "\"");

      // do the install
      try
      {
        // UseShellExecute must be false for output redirection to work.
        var startInfo = new ProcessStartInfo("msiexec")
        {
          Arguments = arguments,
          WorkingDirectory = dirPath,
          RedirectStandardOutput = true,
          UseShellExecute = false,
        };

        var process = new Process() { StartInfo = startInfo };
        process.OutputDataReceived += (sender, e) =>
        {
          // The handler receives null when the stream ends, so null and blank lines are skipped.
          if (!string.IsNullOrEmpty(e.Data))
          {
            Console.WriteLine(e.Data);
          }
        };

        process.Start();
        // Asynchronous reading can only begin after Start.
        process.BeginOutputReadLine();
        process.WaitForExit();
        return process.ExitCode;
      }
      catch (Exception e)
      {
        Console.WriteLine($"Installation failed: {e}");
        // A bare throw keeps the original stack trace after logging.
        throw;
      }
    }
  }
}

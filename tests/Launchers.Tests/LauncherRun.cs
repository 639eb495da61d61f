/*
 * A test makes one LauncherRun per case and uses Put to place files in its folder. It calls Run
 * for the launcher and then reads Output and any files the launcher left behind. Disposing the run
 * deletes the folder and everything in it.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Launchers.Tests
{
    /// <summary>
    /// Runs a launcher's Main as its own process under Mono, from a temporary folder that holds a
    /// copy of the launcher and the files a test puts beside it, with the msiexec stand-in on PATH.
    /// </summary>
    internal sealed class LauncherRun : IDisposable
    {
        public LauncherRun()
        {
            // The GUID in N format is 32 hex digits with no hyphens, giving each run its own
            // folder name.
            Folder = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public string Folder { get; }

        public string Output { get; private set; }

        public string Put(string name, string content = "", bool executable = false)
        {
            var path = Path.Combine(Folder, name);
            File.WriteAllText(path, content);
            if (executable)
            {
                // The launchers start these files as processes, so scripts need the execute bit;
                // the wait makes sure chmod has finished before the file is used.
                Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            }
            return path;
        }

        public int Run(string exeName, params string[] args)
        {
            // Copying the launcher makes its own folder and its working folder the same test
            // folder that holds the files the test put there.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName), Path.Combine(Folder, exeName));
            // Arguments are joined with single spaces and are not quoted, so a caller must wrap
            // any argument that holds spaces in double quotes, as the log-folder tests do.
            var startInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, exeName) + "\" " + string.Join(" ", args))
            {
                WorkingDirectory = Folder,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            // The stubs/msiexec folder goes first on PATH, so the msiexec there is found before
            // any other.
            startInfo.EnvironmentVariables["PATH"] = Path.Combine(RepositoryRoot(), "stubs", "msiexec") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (var process = Process.Start(startInfo))
            {
                // Reading all output before waiting keeps the child from blocking on a full pipe;
                // the read returns once the child closes its output.
                Output = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    throw new TimeoutException(exeName + " did not end");
                }
                return process.ExitCode;
            }
        }

        internal static string RepositoryRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries' folder until it finds a folder holding All.slnx,
            // which is taken as the repository root.
            while (!File.Exists(Path.Combine(dir.FullName, "All.slnx")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}

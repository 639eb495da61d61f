/*
 * Entry point that parses the arguments and, if a log path was given, opens a log file. It runs a
 * silent install or upgrade when series names or -u were given, and then opens the driver manager
 * visibly if -l was given. The log writer is shared static state, so Launcher's calls to
 * WriteToLog go to the same file.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DriverManager;

namespace Fenreria.DriverManager
{
    internal class Program
    {
        /// <summary>
        /// Both stay null unless -log= was given, and WriteToLog then writes only to the console.
        /// </summary>
        private static FileStream _stream;
        private static StreamWriter _writer;

        public static void WriteToLog(string entry)
        {
            _writer?.WriteLine(entry);
            Console.WriteLine(entry);
        }

        private static int Main(string[] args)
        {
            var launcher = new Launcher();
            var parser = new ArgumentParser();
            parser.Parse(args);
            try
            {
                int exitCode = 0;
                if (parser.LogPath != null)
                {
                    // File.Create overwrites any file already at that path.
                    _stream = File.Create(parser.LogPath);
                    _writer = new StreamWriter(_stream);
                }
                WriteToLog("dmlaunch running");
                WriteToLog("dmlaunch args: " + string.Join(";", args));
                // With neither series names nor -u, no silent run happens and the exit code stays
                // 0.
                if (parser.SeriesToInstall.Count > 0 || parser.Upgrade)
                {
                    exitCode = launcher.LaunchSilent(parser.Upgrade, parser.SeriesToInstall.ToList());
                }

                if (parser.LaunchAfter)
                {
                    // The visible instance is started with no arguments.
                    launcher.Launch(false);
                }

                WriteToLog($"dmlaunch returning exit code {exitCode}");
                return exitCode;
            }
            catch (Win32Exception)
            {
                // Failures that surface as Win32Exception give -1, and any other exception gives
                // -2.
                return -1;
            }
            catch (Exception)
            {
                return -2;
            }
            finally
            {
                // The writer is disposed first so that its buffered lines are flushed into the
                // stream before the stream closes.
                _writer?.Dispose();
                _stream?.Dispose();
            }
        }
    }
}

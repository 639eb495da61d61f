/*
 * Tests the driver-manager launcher as a whole process and tests its argument parser directly. The
 * launch tests use LauncherRun to run the launcher under Mono. A shell script named
 * DriverManager.exe sits beside it, echoes its arguments and exits with a chosen code. The tests
 * then check the launcher's output, exit status and log file.
 */
using System.IO;
using DriverManager;
using Xunit;

namespace Launchers.Tests
{
    public class DriverManagerLaunchTests
    {
        [Fact]
        public void Launcher_StartsDriverManagerSilentlyAndReturnsItsExitCode()
        {
            using (var run = new LauncherRun())
            {
                // The script prints what the launcher forwarded, and its unusual exit code 42 lets
                // the test tell a passed-through code from one the launcher makes itself.
                run.Put("DriverManager.exe", "#!/bin/sh\necho \"driver manager $@\"\nexit 42\n", true);
                var log = Path.Combine(run.Folder, "dm.log");

                Assert.Equal(42, run.Run("Fenreria.DriverManager.exe", "-u", "SP932U", "\"-log=" + log + "\""));
                // The launcher is expected to put -s in front of the caller's arguments before the
                // series name.
                Assert.Contains("driver manager -s -u SP932U", run.Output);
                var logText = File.ReadAllText(log);
                Assert.Contains("Driver manager returned 42", logText);
                Assert.Contains("dmlaunch returning exit code 42", logText);
            }
        }

        [Fact]
        public void Launcher_WithoutDriverManager_Fails()
        {
            using (var run = new LauncherRun())
            {
                // The launcher's -2 reaches the test as -2 & 0xFF = 254, because Unix keeps only
                // the low 8 bits of an exit status.
                Assert.Equal(-2 & 0xFF, run.Run("Fenreria.DriverManager.exe", "-u"));
                Assert.Contains("Will tell driver manager to upgrade drivers", run.Output);
            }
        }

        [Fact]
        public void ArgumentParser_ReadsFlagsLogPathAndSeries()
        {
            var parser = new ArgumentParser();
            parser.Parse(new[] { "-s", "-u", "-l", "-h", "-log=\"C:\\logs\\a=b.txt\"", "SP932U", "-x" });

            Assert.True(parser.Silent && parser.Upgrade && parser.LaunchAfter && parser.Help);
            // The value after -log= is expected to stop at the next '=', so C:\logs\a=b.txt gives
            // C:\logs\a, and its double quotes are dropped.
            Assert.Equal("C:\\logs\\a", parser.LogPath);
            // Any argument that is not a known flag counts as a series, even -x.
            Assert.Equal(new[] { "SP932U", "-x" }, parser.SeriesToInstall);

            parser.Parse(new[] { "PyrocamIII", "-log='/tmp/dm.log'" });

            Assert.Equal(new[] { "PyrocamIII" }, parser.SeriesToInstall);
            Assert.Equal("/tmp/dm.log", parser.LogPath);
            // The second Parse passes neither flag, yet both are still expected set, so a reused
            // parser keeps them or they start out true.
            Assert.True(parser.Silent && parser.Upgrade);
        }
    }
}

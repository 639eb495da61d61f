/*
 * Runs each setup launcher under Mono in a fresh LauncherRun folder and checks what it passed to
 * the installer it started. The .msi launchers reach the msiexec from the repository's stubs
 * folder on PATH. That msiexec prints the package, UI level and properties to Output and writes
 * its log text into the file the launcher named. The Pleora launcher instead starts a shell script
 * named like its installer. Tests that use a log folder pass it, quoted, as the launcher's only
 * argument and then expect exactly one file in it.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Launchers.Tests
{
    public class LauncherTests
    {
        /// <summary>Unix keeps only the low 8 bits of a process's exit status.</summary>
        private const int CannotOpenPackage = 1619 % 256;

        [Fact]
        public void WelvaRia_InstallsThePackageThatFitsTheMachine()
        {
            using (var run = new LauncherRun())
            {
                // The expected Package line carries this file's full path, so the launcher must
                // hand msiexec the package by its path in the launcher's folder.
                var msi = run.Put("Drivers-x64.msi");

                Assert.Equal(0, run.Run("WelvaRia.exe"));
                Assert.Contains("Package: " + msi, run.Output);
                Assert.Contains("Installation completed successfully", run.Output);
            }
        }

        [Fact]
        public void WelroTro_InstallsItsFeaturesWithADatedLogAndEchoesTheInstaller()
        {
            using (var run = new LauncherRun())
            {
                run.Put("CameraDrivers-x64.msi");
                var logDir = Directory.CreateDirectory(Path.Combine(run.Folder, "logs")).FullName;

                Assert.Equal(0, run.Run("WelroTro.exe", "\"" + logDir + "\""));
                Assert.Contains("UI level: basic", run.Output);
                // The match is on the whole substring, so the four features must appear in this
                // order, comma-separated and with no spaces.
                Assert.Contains("Property: ADDLOCAL=MELREMEX1394Drivers,MELREMEXUsbDriver,MELREMEXGigEDriver,Executables", run.Output);
                // Single fails unless exactly one file was written. Its name must be the package
                // name followed by eight digits, a dash, six digits and .txt.
                var log = Directory.GetFiles(logDir).Single();
                Assert.Matches(new Regex(@"CameraDrivers-x64-\d{8}-\d{6}\.txt$"), log);
                Assert.Contains("Installation completed successfully", File.ReadAllText(log));
            }
        }

        [Fact]
        public void WelroTro_WithoutPackage_ReturnsTheInstallersErrorAndWritesNoLog()
        {
            using (var run = new LauncherRun())
            {
                // No package is put in the folder, so msiexec is expected to fail with 1619, which
                // the test sees as 83.
                Assert.Equal(CannotOpenPackage, run.Run("WelroTro.exe"));
                Assert.Contains("Error 1619", run.Output);
                // With no log folder argument, the launcher is expected to pass no verbose-log
                // switch.
                Assert.DoesNotContain("/l*v", run.Output);
            }
        }

        [Fact]
        public void PyrocamIIISetup_InstallsThePackageBesideIt()
        {
            using (var run = new LauncherRun())
            {
                var msi = run.Put("PyrocamIIIDrivers-x64.msi");

                Assert.Equal(0, run.Run("PyrocamIIISetup.exe"));
                Assert.Contains("Package: " + msi, run.Output);
                // Unlike WelroTro's basic level and PowerMeter's none, this launcher is expected
                // to show the installer's full UI.
                Assert.Contains("UI level: full", run.Output);
            }
        }

        [Fact]
        public void PowerMeterSetup_InstallsQuietlyWithLogAndReturnsTheExitCode()
        {
            using (var run = new LauncherRun())
            {
                run.Put("PowerMeterDrivers-x64.msi");
                var logDir = Directory.CreateDirectory(Path.Combine(run.Folder, "logs")).FullName;

                // The log folder is quoted because Run joins arguments with spaces and the
                // temporary path may hold them.
                Assert.Equal(0, run.Run("PowerMeterSetup.exe", "\"" + logDir + "\""));
                Assert.Contains("UI level: none", run.Output);
                Assert.Contains("Installation completed successfully", File.ReadAllText(Directory.GetFiles(logDir).Single()));
            }
        }

        [Fact]
        public void PleoraSetup_RunsTheInstallerAndCopiesTheLicence()
        {
            using (var run = new LauncherRun())
            {
                // The script prints all its arguments on one line and exits 5, so a returned 5
                // shows the launcher passes the installer's code through.
                run.Put("eBUS_SDK-64-bit.exe", "#!/bin/sh\necho \"installer $@\"\nexit 5\n", true);
                run.Put("Mivelin2.lic", "licence");

                Assert.Equal(5, run.Run("PleoraSetup.exe"));
                // The switches are expected in exactly this order: /S, then /v/qn, then the two /v
                // properties set to 1 and 0.
                Assert.Contains("installer /S /v/qn /vEBUSUNIVERSALPROFORETHERNET=1 /vEBUSUNIVERSALPROFORUSB3VISION=0", run.Output);
                // Here the Windows licence folders are plain folder names below the working folder.
                Assert.Equal("licence", File.ReadAllText(Path.Combine(run.Folder, @"C:\Program Files\Pleora Technologies Inc\eBUS SDK\Licenses\", "Mivelin2.lic")));
                // The same licence text must also appear in the second Licenses folder.
                Assert.Equal("licence", File.ReadAllText(Path.Combine(run.Folder, @"C:\Program Files (x86)\Pleora Technologies Inc\eBUS SDK\Licenses\", "Mivelin2.lic")));
            }
        }

        [Fact]
        public void PleoraSetup_PassesTheVerboseLogThroughTheWrapperToTheWindowsInstaller()
        {
            using (var run = new LauncherRun())
            {
                // This script prints each argument on its own line in brackets, so the output
                // shows how the launcher's arguments were split.
                run.Put("eBUS_SDK-64-bit.exe", "#!/bin/sh\nfor a in \"$@\"; do echo \"arg[$a]\"; done\nexit 0\n", true);
                var logDir = Directory.CreateDirectory(Path.Combine(run.Folder, "logs")).FullName;

                Assert.Equal(0, run.Run("PleoraSetup.exe", "\"" + logDir + "\""));
                // The log switch must arrive as a single argument: /v/l*v, a space, then the log
                // file path in double quotes, built from the escaped log folder, a slash and a
                // name ending in .txt.
                Assert.Matches(new Regex(@"arg\[/v/l\*v """ + Regex.Escape(logDir) + @"/[^""]+\.txt""\]"), run.Output);
            }
        }
    }
}

/*
 * Runs Windows Installer on a package stored beside this executable, chosen by OS bitness, and
 * waits for the install to end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WelvaRia
{
    class Program
    {
        static void Main(string[] args)
        {
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // The first file whose name contains 64 or 86 is chosen; First throws if none matches.
            string msiPath = Environment.Is64BitOperatingSystem
                ? Directory.GetFiles(directory, "*64*").First()
                : Directory.GetFiles(directory, "*86*").First();

            var psi = new ProcessStartInfo("msiexec.exe")
            {
                Arguments = "/i \"" + msiPath + "\"",
                WorkingDirectory = directory
            };

            var p = new Process { StartInfo = psi };
            p.Start();
            // Blocks until msiexec exits.
            p.WaitForExit();
        }
    }
}

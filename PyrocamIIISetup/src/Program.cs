/*
 * Runs msiexec on the first file in this program's folder whose name contains 64 or 86, chosen by
 * OS bitness, and waits for it to finish.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PyrocamIIISetup
{
    class Program
    {
        static void Main(string[] args)
        {
            string sDir = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );

            string sInstaller = ( Environment.Is64BitOperatingSystem ) ?
                 Directory.GetFiles( sDir, "*64*" ).FirstOrDefault()
                : Directory.GetFiles( sDir, "*86*" ).FirstOrDefault();

            ProcessStartInfo psiStartInfo = new ProcessStartInfo( "msiexec.exe" )
            {
                Arguments = "/i \"" + sInstaller + "\"",
                WorkingDirectory = sDir
            };

            Process process = new Process() { StartInfo = psiStartInfo };
            process.Start();
            // Blocking here means this program exits only after msiexec does.
            process.WaitForExit();
        }
    }
}

/*
 * Turns the command-line words into switches and a list of requested series names. App reads the
 * properties after a single Parse call.
 */
using System.Collections.Generic;

namespace DriverManager
{
    public class ArgumentParser
    {
        private List<string> _seriesToInstall;

        /// <summary>
        /// Each word is compared exactly and case-sensitively, so -U or -x are not switches and
        /// land in SeriesToInstall like a series name. SeriesToInstall is null until Parse runs. A
        /// second call resets the list but not the flags.
        /// </summary>
        public void Parse(string[] args)
        {
            _seriesToInstall = new List<string>();
            foreach (var arg in args)
            {
                if ("-u".Equals(arg))
                {
                    Upgrade = true;
                }
                else if ("-s".Equals(arg))
                {
                    Silent = true;
                }
                else if ("-l".Equals(arg))
                {
                    LaunchAfter = true;
                }
                else if (arg.StartsWith("-log="))
                {
                    // -log="C:\Logs" yields C:\Logs once the quotes are trimmed. Text after a
                    // second '=' is dropped, and a bare -log= gives an empty path.
                    var split = arg.Split(new[] {'='});
                    if (split.Length > 1)
                    {
                        LogPath = split[1].Trim(new[] {'\"', '\''});
                    }
                }
                else if (arg.Equals("-h") || arg.Equals("-help"))
                {
                    Help = true;
                }
                else
                {
                    _seriesToInstall.Add(arg);
                }
            }
        }

        public string LogPath { get; private set; }
        public bool LaunchAfter { get; private set; }
        public IReadOnlyList<string> SeriesToInstall => _seriesToInstall;
        public bool Silent { get; private set; }

        public bool Upgrade { get; private set; }
        public bool Help { get; private set; }
    }
}

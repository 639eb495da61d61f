/*
 * Turns the command-line array into flags, an optional log path and a list of series names to
 * install. Parse must run before SeriesToInstall is read, because the list is only created there.
 * Each argument is checked against the known switches in order, and anything that matches none of
 * them is kept as a series name.
 */
using System.Collections.Generic;

namespace DriverManager
{
    public class ArgumentParser
    {
        /// <summary>
        /// Stays null until Parse runs and is exposed only through the read-only SeriesToInstall
        /// view.
        /// </summary>
        private List<string> _seriesToInstall;

        public void Parse(string[] args)
        {
            _seriesToInstall = new List<string>();
            // Matching is exact and case-sensitive, so "-U" or "--u" is not a switch and ends up
            // in the series list.
            foreach (var arg in args)
            {
                // go through arguments to see if it matches any of our known keys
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
                    var parts = arg.Split('=');
                    if (parts.Length > 1)
                    {
                        // For -log="out.txt" the text after the first '=' is "out.txt" in quotes,
                        // and Trim strips the quote characters to leave out.txt.
                        LogPath = parts[1].Trim('\"', '\'');
                    }
                }
                else if (arg.Equals("-h") || arg.Equals("-help"))
                {
                    Help = true;
                }
                else
                {
                    // otherwise, if we don't know what it is, assume it is a series to install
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

using System;
using System.Collections.Generic;

namespace EvsaLix.UI
{
    /// <summary>
    /// The program's command line: a file to open (given bare, as Windows passes an opened file,
    /// or after "-File"), and the switches "-SkipConnect" and "-TestAutomation" ("--" and "/"
    /// also start a switch; case does not count).
    /// </summary>
    public class ApplicationArguments
    {
        /// <summary>
        /// The file to open at start; null when none was given.
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// Start without connecting to the last device.
        /// </summary>
        public bool SkipConnect { get; set; }

        /// <summary>
        /// Started by UI test automation.
        /// </summary>
        public bool TestAutomation { get; set; }

        /// <summary>
        /// Nobody is there to answer questions (prompts are skipped).
        /// </summary>
        public bool IsAutomated => TestAutomation;

        /// <summary>
        /// Reads the arguments; an unknown switch is left out.
        /// </summary>
        public void Parse(IReadOnlyList<string> arguments)
        {
            if (arguments == null) throw new ArgumentNullException(nameof(arguments));
            for (var i = 0; i < arguments.Count; i++)
            {
                var argument = arguments[i];
                switch (SwitchName(argument))
                {
                    case "skipconnect":
                        SkipConnect = true;
                        break;
                    case "testautomation":
                        TestAutomation = true;
                        break;
                    case "file":
                        if (i + 1 < arguments.Count)
                        {
                            File = arguments[++i];
                        }

                        break;
                    default:
                        // A path may start with "/", so only "-" marks an unknown switch.
                        if (!argument.StartsWith("-", StringComparison.Ordinal))
                        {
                            File = argument;
                        }

                        break;
                }
            }
        }

        private static string SwitchName(string argument)
        {
            if (!argument.StartsWith("-", StringComparison.Ordinal) && !argument.StartsWith("/", StringComparison.Ordinal))
            {
                return null;
            }

            return argument.TrimStart('-', '/').ToLowerInvariant();
        }
    }
}

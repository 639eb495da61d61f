using System.Text.RegularExpressions;

namespace EvsaLix.Composition
{
    /// <summary>
    /// A name pattern in which "*" stands for any run of characters and "?" for any one; it
    /// matches whole names only. Case counts unless the options say to ignore it.
    /// </summary>
    public class Wildcard : Regex
    {
        public Wildcard(string pattern)
            : this(pattern, RegexOptions.None)
        {
        }

        public Wildcard(string pattern, RegexOptions options)
            : base(ToRegex(pattern), options)
        {
        }

        private static string ToRegex(string pattern)
        {
            return "^" + Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
        }
    }
}

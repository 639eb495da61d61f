using System;

namespace EvsaLix.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Turns the escapes a resource text holds as plain characters ("\n", "\t") into line
        /// breaks and tabs.
        /// </summary>
        public static string ExpandResource(this string text)
        {
            return text?
                .Replace("\\r\\n", Environment.NewLine)
                .Replace("\\n", Environment.NewLine)
                .Replace("\\t", "\t");
        }

        /// <summary>
        /// Whether the texts are equal, ignoring case (ordinal comparison).
        /// </summary>
        public static bool CaseInsensitiveEquals(this string text, string other)
        {
            return string.Equals(text, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether the text holds the part, ignoring case (ordinal comparison).
        /// </summary>
        public static bool CaseInsensitiveContains(this string text, string part)
        {
            return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}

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
    }
}

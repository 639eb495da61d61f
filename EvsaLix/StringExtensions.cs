using System;

namespace EvsaLix
{
    public static class StringExtensions
    {
        /// <summary>
        /// A hash code that is equal for strings that differ only in case.
        /// </summary>
        public static int GetCaseInsensitiveHashCode(this string text) => StringComparer.OrdinalIgnoreCase.GetHashCode(text);
    }
}

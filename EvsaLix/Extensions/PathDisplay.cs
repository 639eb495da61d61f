using System;
using System.IO;

namespace EvsaLix.Extensions
{
    public static class PathDisplay
    {
        private const string Ellipsis = "...";

        /// <summary>
        /// The path, shortened to at most maxLength characters for display: the file name is kept
        /// and the start of the folder is kept as far as it fits, the cut marked with "...", e.g.
        /// "C:\Data\...\Run.bpd". A file name longer than maxLength is cut at its start.
        /// </summary>
        public static string ShortenPathForDisplay(string path, int maxLength)
        {
            if (path == null || path.Length <= maxLength) return path;
            var fileName = Path.GetFileName(path);
            var tail = Path.DirectorySeparatorChar + fileName;
            if (tail.Length + Ellipsis.Length >= maxLength)
            {
                return Ellipsis + fileName.Substring(Math.Max(0, fileName.Length - (maxLength - Ellipsis.Length)));
            }

            var headLength = maxLength - Ellipsis.Length - tail.Length;
            return path.Substring(0, headLength) + Ellipsis + tail;
        }
    }
}

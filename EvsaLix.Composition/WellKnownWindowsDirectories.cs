using System;
using System.IO;

namespace EvsaLix.Composition
{
    /// <summary>
    /// Folders Windows keeps for programs.
    /// </summary>
    public static class WellKnownWindowsDirectories
    {
        /// <summary>
        /// The folder for every user's program data (%ProgramData%).
        /// </summary>
        public static DirectoryInfo ProgramData => new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

        /// <summary>
        /// The folder for the current user's program data (%AppData%).
        /// </summary>
        public static DirectoryInfo ApplicationData => new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));

        /// <summary>
        /// The path of a file given relative to the directory.
        /// </summary>
        public static string CombineWithFilePath(this DirectoryInfo directory, string relativeFilePath)
        {
            if (directory == null) throw new ArgumentNullException(nameof(directory));
            return Path.Combine(directory.FullName, relativeFilePath);
        }
    }
}

using System;

namespace EvsaLix.IO
{
    /// <summary>
    /// The path of a directory.
    /// </summary>
    public sealed class DirectoryPath
    {
        public DirectoryPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("A directory path is required.", nameof(path));
            }

            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// Creates the directory, and any missing parent, if it does not exist yet.
        /// </summary>
        public void Touch() => System.IO.Directory.CreateDirectory(Path);

        public static explicit operator string(DirectoryPath directory) => directory?.Path;

        public override string ToString() => Path;
    }
}

using System;
using System.IO;

namespace EvsaLix.IO
{
    /// <summary>
    /// The path of a file, split into its directory and its file name.
    /// </summary>
    public sealed class FilePath
    {
        public FilePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("A file path is required.", nameof(path));
            }

            Path = System.IO.Path.GetFullPath(path);
            Directory = new DirectoryPath(System.IO.Path.GetDirectoryName(Path));
            FileName = System.IO.Path.GetFileName(Path);
        }

        public string Path { get; }

        public DirectoryPath Directory { get; }

        public string FileName { get; }

        public override string ToString() => Path;

        /// <summary>
        /// The path as text, for the calls that take a path string.
        /// </summary>
        public static implicit operator string(FilePath filePath) => filePath?.Path;
    }
}

/*
 * Implements the file system interface by forwarding each call unchanged to the static System.IO
 * File and Path methods, on the machine's disk.
 */
using EvsaLix.UI.Configuration;

namespace System.IO
{
    /// <summary>
    /// The machine's own file system (the callers name it System.IO.FileSystem).
    /// </summary>
    public sealed class FileSystem : IFileSystem
    {
        /// <summary>
        /// The private constructor makes this the only instance the class creates.
        /// </summary>
        public static readonly FileSystem Default = new FileSystem();

        private FileSystem()
        {
        }

        /// <summary>
        /// Created once with the instance and never replaced.
        /// </summary>
        public IFile File { get; } = new DiskFile();

        public IPath Path { get; } = new DiskPath();

        private sealed class DiskFile : IFile
        {
            public FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) => System.IO.File.Open(path, mode, access, share);

            public bool Exists(string path) => System.IO.File.Exists(path);

            public void Delete(string path) => System.IO.File.Delete(path);
        }

        private sealed class DiskPath : IPath
        {
            public string GetExtension(string path) => System.IO.Path.GetExtension(path);
        }
    }
}

using System;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// The file a process is started from: a program, or a document when the shell opens it.
    /// </summary>
    public sealed class ExecutableProcess
    {
        public ExecutableProcess(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("A path is required.", nameof(path));
            }

            Path = path;
        }

        public string Path { get; }
    }
}

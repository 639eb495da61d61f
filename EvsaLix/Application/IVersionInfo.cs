using System;

namespace EvsaLix.Application
{
    /// <summary>
    /// A program's version, and the file (state) version it writes.
    /// </summary>
    public interface IVersionInfo
    {
        Version Version { get; }

        Version FileVersion { get; }
    }
}

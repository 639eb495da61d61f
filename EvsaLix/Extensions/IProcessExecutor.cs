using System;

namespace EvsaLix.Extensions
{
    /// <summary>
    /// Starts processes, e.g. to open a document with the program its file type belongs to.
    /// </summary>
    public interface IProcessExecutor
    {
        void Start(ExecutableProcess process, Action<ProcessStartOptions> configure = null);
    }
}

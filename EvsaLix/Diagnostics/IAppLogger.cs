using System;

namespace EvsaLix.Diagnostics
{
    /// <summary>
    /// The application's log.
    /// </summary>
    public interface IAppLogger
    {
        void Error(Exception exception, string message);

        void Error(string message);

        void Warning(string message);

        void Information(string message);

        void Debug(string message);

        void Verbose(string message);
    }
}

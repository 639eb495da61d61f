using System;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// The console service is installed but not running.
    /// </summary>
    [Serializable]
    public class ConsoleServiceNotRunningException : Exception
    {
        public ConsoleServiceNotRunningException(string message)
            : base(message)
        {
        }
    }
}

using System;

namespace Fenreria.Interfaces.ConsoleService
{
    /// <summary>
    /// The console service is not installed on the computer.
    /// </summary>
    [Serializable]
    public class ConsoleServiceUnavailableException : Exception
    {
        public ConsoleServiceUnavailableException(string message)
            : base(message)
        {
        }
    }
}

using System;

namespace Fenreria.Interfaces.DataServer
{
    /// <summary>
    /// The data server is held by another application, named by the exception.
    /// </summary>
    [Serializable]
    public class DataServerMismatchException : Exception
    {
        public DataServerMismatchException(string message, string applicationName)
            : base(message)
        {
            ApplicationName = applicationName;
        }

        public string ApplicationName { get; }
    }
}

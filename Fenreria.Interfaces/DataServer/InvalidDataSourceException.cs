using System;

namespace Fenreria.Interfaces.DataServer
{
    /// <summary>
    /// The data server could not provide the data source asked for; the message says why.
    /// </summary>
    [Serializable]
    public class InvalidDataSourceException : Exception
    {
        public InvalidDataSourceException(string message)
            : base(message)
        {
        }
    }
}

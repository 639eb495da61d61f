using System;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// A saved file cannot be read by this version.
    /// </summary>
    public class PersistedFileVersionException : Exception
    {
        public PersistedFileVersionException(string message) : base(message)
        {
        }
    }
}

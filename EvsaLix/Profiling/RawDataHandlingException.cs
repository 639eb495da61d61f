/*
 * Wraps a failure in raw data handling, keeping the cause as the inner exception.
 */
using System;

namespace EvsaLix.Profiling
{
    public class RawDataHandlingException : Exception
    {
        public RawDataHandlingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

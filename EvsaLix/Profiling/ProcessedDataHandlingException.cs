/*
 * Wraps a failure in processed data handling, keeping the cause as the inner exception.
 */
using System;

namespace EvsaLix.Profiling
{
    public class ProcessedDataHandlingException : Exception
    {
        public ProcessedDataHandlingException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

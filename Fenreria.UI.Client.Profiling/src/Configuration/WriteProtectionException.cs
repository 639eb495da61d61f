/*
 * Declares an exception type that adds no state of its own and exposes the usual Exception
 * constructor set, so callers choose only the message and inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Fenreria.UI.Client.Configuration
{
    public class WriteProtectionException : Exception
    {
        public WriteProtectionException()
        {
        }

        public WriteProtectionException(string message) : base(message)
        {
        }

        public WriteProtectionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Restores the base exception's data from serialized form, which is all this type holds.
        /// </summary>
        protected WriteProtectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

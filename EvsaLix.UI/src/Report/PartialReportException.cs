/*
 * Exception for a report that was only partly produced, with the usual four constructors, so it
 * can carry a message and an inner cause and be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace EvsaLix.UI.Report {
    [Serializable]
    public class PartialReportException : Exception {
        public PartialReportException() {
        }

        public PartialReportException(string message)
            : base(message) {
        }

        public PartialReportException(string message, Exception innerException)
            : base(message, innerException) {
        }

        protected PartialReportException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }
}

/*
 * General report failure exception with the usual constructors; the protected SerializationInfo
 * constructor lets this [Serializable] type be rebuilt from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace EvsaLix.UI.Report {
    [Serializable]
    public class ReportException : Exception {
        public ReportException() {
        }

        public ReportException(string message)
            : base(message) {
        }

        public ReportException(string message, Exception inner)
            : base(message, inner) {
        }

        protected ReportException(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }
    }
}

using System.Runtime.Serialization;
using Fenreria.Interfaces.Logger;

namespace Fenreria.UI.Client.Controllers
{
    /// <summary>
    /// Base for recording errors. LogStatus is fixed when the exception is created, while Handled
    /// and StopDataSource start false and are set later by whoever handles the error.
    /// </summary>
    [System.Serializable]
    public class LoggingException : System.Exception
    {
		/// <summary>
		/// The status of the file being written by the Logger.
		/// </summary>
		public LogStatus LogStatus { get; }

		/// <summary>
		/// Error has been handled and LogStatus has been set. LogStatus indicates whether the logging will continue or stop.
		/// </summary>
		public bool Handled { get; set; } = false;

		/// <summary>
		/// Indicates whether the cause of the exception was a Stop. If so the data source should also be stopped.
		/// </summary>
		public bool StopDataSource { get; set; } = false;

        /// <summary>
        /// Every constructor requires a LogStatus, so no instance exists without a recording
        /// status.
        /// </summary>
        public LoggingException(LogStatus logStatus) : base()
		{
			LogStatus = logStatus;
		}

        /// <inheritdoc cref="System.Exception.Exception(string)"/>
        public LoggingException(string message, LogStatus logStatus) : base(message)
		{
			LogStatus = logStatus;
		}

        /// <inheritdoc cref="System.Exception.Exception(string, System.Exception)"/>
        public LoggingException(string message, System.Exception innerException, LogStatus logStatus) :
			base(message, innerException)
		{
			LogStatus = logStatus;
		}

		// Don't want to support this serialization constructor
		// but the TestExplorer won't run tests without it.
		protected LoggingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}

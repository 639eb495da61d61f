using System.Runtime.Serialization;
using Fenreria.Interfaces.Logger;

namespace Fenreria.UI.Client.Controllers
{
    /// <summary>
    /// Always reports LogStatus.ExistingFiles, because every constructor passes it, so callers
    /// cannot pick another status.
    /// </summary>
    [System.Serializable]
    public class OverwriteException : LoggingException
    {
		/// <summary>
		/// No constructor sets this, so it keeps its default value until a handler assigns how
		/// existing files should be overwritten.
		/// </summary>
		public OverwriteMode OverwriteMode { get; set; }

		/// <inheritdoc cref="System.Exception.Exception()"/>
		public OverwriteException() : base(LogStatus.ExistingFiles) { }

        /// <inheritdoc cref="System.Exception.Exception(string)" />
        public OverwriteException(string message) : base(message, LogStatus.ExistingFiles)
        {
        }

        /// <inheritdoc cref="System.Exception.Exception(string, System.Exception)"/>
        public OverwriteException(string message, System.Exception innerException) :
            base(message, innerException, LogStatus.ExistingFiles) { }

        // Don't want to support this serialization constructor
		// but the TestExplorer won't run tests without it.
		protected OverwriteException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

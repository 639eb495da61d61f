using System;

namespace Fenreria.Interfaces.Setup
{
    /// <summary>
    /// A settings file could not be written or read.
    /// </summary>
    public class PersistenceException : Exception
    {
        public PersistenceException(PersisterStatus status, string message) : base(message)
        {
            Status = status;
        }

        public PersisterStatus Status { get; }

        /// <summary>
        /// The exception for a failed status; null for success.
        /// </summary>
        public static PersistenceException GetException(PersisterStatus status)
        {
            return status == PersisterStatus.NoError ? null : new PersistenceException(status, "The settings file could not be written or read (" + status + ").");
        }
    }

    /// <summary>
    /// Keys of a data source's own settings.
    /// </summary>
    public enum IsoStoreState
    {
        /// <summary>The state of the camera's trunk.</summary>
        CameraState,
    }
}

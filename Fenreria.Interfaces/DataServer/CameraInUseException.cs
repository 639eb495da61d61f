using System;
using EvsaLix.Application;

namespace Fenreria.Interfaces.DataServer
{
    /// <summary>
    /// The camera is held by another application.
    /// </summary>
    [Serializable]
    public class CameraInUseException : Exception
    {
        public CameraInUseException(string message, ApplicationTypes inUseApplication)
            : base(message)
        {
            InUseApplication = inUseApplication;
        }

        /// <summary>
        /// The application that holds the camera.
        /// </summary>
        public ApplicationTypes InUseApplication { get; }
    }
}

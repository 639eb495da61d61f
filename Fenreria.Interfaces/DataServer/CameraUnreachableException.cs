using System;

namespace Fenreria.Interfaces.DataServer
{
    /// <summary>
    /// The camera was found but cannot be reached (its link or power is gone).
    /// </summary>
    [Serializable]
    public class CameraUnreachableException : Exception
    {
        public CameraUnreachableException(string message)
            : base(message)
        {
        }
    }
}

using System;

namespace EvsaLix.UI
{
    /// <summary>
    /// Rendering or exporting graphics failed.
    /// </summary>
    public class GraphicsException : Exception
    {
        public GraphicsException(string message)
            : base(message)
        {
        }
    }
}

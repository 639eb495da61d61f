using System.Net.Sockets;
using System.Runtime.Remoting;

namespace Fenreria.TreePattern.Interfaces
{
    /// <summary>
    /// Callback helpers for services that may live in another process.
    /// </summary>
    public static class SupportServerChangeExtensions
    {
        /// <summary>
        /// Removes the callback, giving false instead of an exception when the service's process
        /// or connection is gone.
        /// </summary>
        public static bool RemoveCallbackSafe(this ISupportServerChange server, IServerChange callback)
        {
            try
            {
                return server.RemoveCallback(callback);
            }
            catch (RemotingException)
            {
                return false;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}

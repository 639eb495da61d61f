using System;

namespace Fenreria.TreePattern
{
    /// <summary>
    /// A remotable object that lives as long as its process: its remoting lease never expires, so
    /// a client keeps reaching the same instance.
    /// </summary>
    public class SingletonRefObject : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}

using System;

namespace Fenreria.Remoting
{
    /// <summary>
    /// A channel on which a server reaches this program; disposing closes it.
    /// </summary>
    public interface IRemotingChannel : IDisposable
    {
        string Name { get; }
    }
}

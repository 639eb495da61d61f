using Fenreria.Remoting;

namespace Fenreria.Interfaces.DataSource
{
    /// <summary>
    /// Builds the channel on which the data server calls back into this program.
    /// </summary>
    public interface IChannelBuilder
    {
        IRemotingChannel BuildChannel(string name);
    }
}

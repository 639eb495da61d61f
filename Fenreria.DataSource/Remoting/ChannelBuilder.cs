using Fenreria.Interfaces.DataSource;

namespace Fenreria.Remoting
{
    /// <summary>
    /// The data server is reached in this process (see ConsoleChannel), so it calls back on
    /// plain references and a channel needs nothing opened.
    /// </summary>
    public class ChannelBuilder : IChannelBuilder
    {
        public IRemotingChannel BuildChannel(string name)
        {
            return new InProcessChannel(name);
        }

        private class InProcessChannel : IRemotingChannel
        {
            public InProcessChannel(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public void Dispose()
            {
            }
        }
    }
}

/*
 * Switches the connected data source in a fixed order. Frames stop first, then listeners are told
 * a change is coming, then the old source is disconnected through the console channel's data
 * server. The new one is connected last. A null choice leaves nothing connected and still reports
 * DataSourceChanged. A failed connect reports DataSourceChangeFailed and leaves both properties
 * null.
 */
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    /// <summary>
    /// Connects the data source chosen through the data server and holds its camera trunk. A
    /// change stops the frames, tells listeners it is coming, releases the earlier camera and
    /// then tells them whether the new one connected.
    /// </summary>
    public class SourceSelectConnect : ISourceSelectConnect
    {
        private readonly ServerChangeCollection<IDataSourceChange> _callbacks = new ServerChangeCollection<IDataSourceChange>();
        private readonly ISupportGetInterfaceX _dsTrunk;
        private readonly IConsoleChannel _channel;

        public SourceSelectConnect(ISupportGetInterfaceX dsTrunk, IConsoleChannel channel)
        {
            _dsTrunk = dsTrunk;
            _channel = channel;
        }

        public IDSInfo DataSourceInfo { get; private set; }

        public ICoreLogicTrunk RawDataSourceTrunk { get; private set; }

        public void SelectDataSource(IDSInfo dataSourceInfo)
        {
            // The frames stop before the old camera is released, so the frame thread does not keep
            // grabbing from a source being disconnected.
            _dsTrunk.GetInterface<ISourceStartStop>("START_STOP_SOURCE").Stop();
            _callbacks.CallAll(cb => cb.DataSourceChanging(this));
            if (DataSourceInfo != null)
            {
                _channel.DataServer.Disconnect(DataSourceInfo);
                // Both properties are cleared before connecting, so if the connect below fails or
                // throws, the old source no longer shows as selected.
                RawDataSourceTrunk = null;
                DataSourceInfo = null;
            }

            var trunk = dataSourceInfo == null ? null : _channel.DataServer.Connect(dataSourceInfo);
            // Only a non-null choice can fail here; selecting null goes on to report the change
            // with both properties null.
            if (dataSourceInfo != null && trunk == null)
            {
                _callbacks.CallAll(cb => cb.DataSourceChangeFailed(this));
                return;
            }

            RawDataSourceTrunk = trunk;
            DataSourceInfo = dataSourceInfo;
            _callbacks.CallAll(cb => cb.DataSourceChanged(this));
        }

        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IDataSourceChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IDataSourceChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            (callback as IDataSourceChange)?.DataSourceChanged(this);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Configuration;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Remoting;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.DataSource
{
    /// <summary>
    /// The data-source trunk: the camera pipeline from source selection to the frame computers,
    /// built on first request by key. Keys it does not know go to the parent trunk. The data
    /// server is reached through ConsoleChannel.Default.
    /// </summary>
    public class DataSourceCoreLogicTrunk : CoreLogicTrunk, IPersistent, IDisposable
    {
        private readonly ISupportGetInterfaceX _mainTrunk;
        private FrameSource _frameSource;

        public DataSourceCoreLogicTrunk(ISupportGetInterfaceX mainTrunk)
        {
            _mainTrunk = mainTrunk;
        }

        /// <summary>
        /// Keys may use any spelling of a <see cref="DataSourceInterfaces"/> member. The selected
        /// camera's trunk (RawDataSourceInterfaces.ISupportInterfaceX) is looked up anew each time.
        /// </summary>
        public override object GetInterfaceX(string interfaceX)
        {
            if (InterfaceKeys.Names(interfaceX, RawDataSourceInterfaces.ISupportInterfaceX))
                return GetInterface<ISourceSelectConnect>(DataSourceInterfaces.SOURCE_SELECT_CONNECT).RawDataSourceTrunk;

            interfaceX = InterfaceKeys.Canonical<DataSourceInterfaces>(interfaceX);
            lock (_interfaceDict)
            {
                if (!_interfaceDict.ContainsKey(interfaceX))
                {
                    var created = InterfaceKeys.TryParse(interfaceX, out DataSourceInterfaces key, out var rest) && rest == null ? Create(key) : null;
                    if (created == null)
                        return _mainTrunk?.GetInterfaceX(interfaceX);

                    AddInterfaceX(interfaceX, created);
                }

                return base.GetInterfaceX(interfaceX);
            }
        }

        public override void AddInterfaceX(string interfaceX, object o)
        {
            base.AddInterfaceX(InterfaceKeys.Canonical<DataSourceInterfaces>(interfaceX), o);
        }

        /// <summary>
        /// The trunk's changes are those of its selection (IDataSourceChange), its frame buffer
        /// and its capture (rate, frames served); each callback goes to the services it is for.
        /// </summary>
        public override bool AddCallback(IServerChange callback)
        {
            bool added = false;
            foreach (var server in ChangeServers)
                added |= server.AddCallback(callback);
            return added;
        }

        public override bool RemoveCallback(IServerChange callback)
        {
            bool removed = false;
            foreach (var server in ChangeServers)
                removed |= server.RemoveCallback(callback);
            return removed;
        }

        public override void EventRefresh(IServerChange callback)
        {
            foreach (var server in ChangeServers)
                server.EventRefresh(callback);
        }

        private IEnumerable<ISupportServerChange> ChangeServers =>
            new[] { DataSourceInterfaces.SOURCE_SELECT_CONNECT, DataSourceInterfaces.FRAMEBUFFER, DataSourceInterfaces.CAPTURE }
                .Select(key => GetInterface<ISupportServerChange>(key)).Where(server => server != null);

        private T GetInterface<T>(DataSourceInterfaces key) where T : class
        {
            return GetInterfaceX(key.ToString()) as T;
        }

        private object Create(DataSourceInterfaces key)
        {
            switch (key)
            {
                case DataSourceInterfaces.CAPTURE:
                case DataSourceInterfaces.CONSUMER:
                case DataSourceInterfaces.START_STOP_SOURCE:
                    return _frameSource ?? (_frameSource = new FrameSource(this));
                case DataSourceInterfaces.SOURCE_SELECT_CONNECT:
                    return new SourceSelectConnect(this, ConsoleChannel.Default);
                case DataSourceInterfaces.DS_FINDER:
                    return new DataSourceFinderProxy(ConsoleChannel.Default, null);
                case DataSourceInterfaces.FRAMEBUFFER:
                    return new FrameBuffer();
                case DataSourceInterfaces.FRAME_COMPUTER_MANAGER:
                    return new FrameComputerManager(this);
                case DataSourceInterfaces.AUTOX:
                    return new AutoX(this);
                case DataSourceInterfaces.BLOOMING_ENABLER:
                    return new BloomingCorrectionEnabler(this);
                case DataSourceInterfaces.CHANNEL_BUILDER:
                    return new ChannelBuilder();
                case DataSourceInterfaces.IConsoleChannel:
                    return ConsoleChannel.Default;
                case DataSourceInterfaces.IDSProcessorTrunk:
                    return new FrameProcessor();
                case DataSourceInterfaces.IUltracal:
                    return new Ultracal(this);
                case DataSourceInterfaces.IDataSourceHW2CoreLogicTrigger:
                    return new VideoTrigger();
                default:
                    return null;
            }
        }

        /// <summary>
        /// The camera keeps its own settings, so the trunk's state is empty for derived trunks to
        /// fill.
        /// </summary>
        public virtual IPersistentStateDictionary GetState()
        {
            return new PersistentStateDictionary();
        }

        public virtual void SetState(IPersistentStateDictionary nodes)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops the frames and releases the camera.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing || _frameSource == null)
                return;

            _frameSource.Stop();
            (GetInterfaceX(DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString()) as SourceSelectConnect)?.SelectDataSource(null);
        }
    }
}

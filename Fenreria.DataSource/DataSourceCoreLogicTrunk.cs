using System;
using EvsaLix.Configuration;
using Fenreria.Interfaces.ConsoleService;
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

        public override object GetInterfaceX(string interfaceX)
        {
            lock (_interfaceDict)
            {
                if (!_interfaceDict.ContainsKey(interfaceX))
                {
                    var created = Create(interfaceX);
                    if (created == null)
                        return _mainTrunk?.GetInterfaceX(interfaceX);

                    AddInterfaceX(interfaceX, created);
                }

                return base.GetInterfaceX(interfaceX);
            }
        }

        private object Create(string interfaceX)
        {
            switch (interfaceX)
            {
                case "CAPTURE":
                case "CONSUMER":
                case "START_STOP_SOURCE":
                    return _frameSource ?? (_frameSource = new FrameSource(this));
                case "SOURCE_SELECT_CONNECT":
                    return new SourceSelectConnect(this, ConsoleChannel.Default);
                case "DS_FINDER":
                    return new DataSourceFinderProxy(ConsoleChannel.Default, null);
                case "FRAMEBUFFER":
                    return new FrameBuffer();
                case "FRAME_COMPUTER_MANAGER":
                    return new FrameComputerManager(this);
                case "AUTOX":
                    return new AutoX(this);
                case "BLOOMING_ENABLER":
                    return new BloomingCorrectionEnabler(this);
                case "CHANNEL_BUILDER":
                    return new ChannelBuilder();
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
            (GetInterfaceX("SOURCE_SELECT_CONNECT") as SourceSelectConnect)?.SelectDataSource(null);
        }
    }
}

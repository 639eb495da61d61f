using System;
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.DataSource;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.Remoting;
using Fenreria.Result.Factory;
using Fenreria.Result.Translator;
using Fenreria.ResultEngine;
using Fenreria.Setup;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Profiler
{
    /// <summary>
    /// The profiler's application trunk, the root the shell's composition creates: it builds on
    /// first request the data-source trunk (DataSourceInterfaces.ISupportInterfaceX), the result
    /// engine that computes its frames (ResultEngineInterfaces.RESULT_ENGINE), the result
    /// translator (ResultEngineInterfaces.ResultTranslatorTrunk), the logger's trunk
    /// (LoggerInterfaces.ILoggerTrunk) and the settings file
    /// (PersisterInterfaces.IPersistSettings), each once. Keys may use any spelling of their
    /// member.
    /// </summary>
    public class ProfilerCoreLogicTrunk : CoreLogicTrunk, IPersistent, IDisposable
    {
        private DataSourceCoreLogicTrunk _dataSourceTrunk;
        private ResultEngineCLT _resultEngine;
        private ResultTranslatorCLT _resultTranslator;
        private LoggerCoreLogicTrunk _logger;
        private IRemotingChannel _channel;

        public ProfilerCoreLogicTrunk()
        {
            ApplicationInfo = EvsaLixApplication.FindApplicationInfo();
        }

        public IApplicationInfo ApplicationInfo { get; }

        public override object GetInterfaceX(string interfaceX)
        {
            lock (_interfaceDict)
            {
                if (InterfaceKeys.Names(interfaceX, DataSourceInterfaces.ISupportInterfaceX))
                    return DataSourceTrunk;
                if (InterfaceKeys.Names(interfaceX, ResultEngineInterfaces.RESULT_ENGINE))
                    return ResultEngine;
                if (InterfaceKeys.Names(interfaceX, ResultEngineInterfaces.ResultTranslatorTrunk))
                    return _resultTranslator ?? (_resultTranslator = new ResultTranslatorCLT(ResultEngine));
                if (InterfaceKeys.Names(interfaceX, LoggerInterfaces.ILoggerTrunk))
                    return _logger ?? (_logger = new LoggerCoreLogicTrunk(DataSourceTrunk, ResultEngine));
                if (InterfaceKeys.Names(interfaceX, ApplicationInterfaces.DeviceGUID))
                    return ApplicationInfo;

                if (InterfaceKeys.Names(interfaceX, PersisterInterfaces.IPersistSettings))
                    interfaceX = PersisterInterfaces.IPersistSettings.ToString();
                if (interfaceX == PersisterInterfaces.IPersistSettings.ToString() && !_interfaceDict.ContainsKey(interfaceX))
                    AddInterfaceX(interfaceX, new Persister(this));

                return base.GetInterfaceX(interfaceX);
            }
        }

        /// <summary>
        /// The camera pipeline; its finder lists the data server's cameras for this application.
        /// </summary>
        private DataSourceCoreLogicTrunk DataSourceTrunk
        {
            get
            {
                if (_dataSourceTrunk != null)
                    return _dataSourceTrunk;

                _dataSourceTrunk = new DataSourceCoreLogicTrunk(this);
                _dataSourceTrunk.AddInterfaceX(DataSourceInterfaces.DS_FINDER.ToString(), new DataSourceFinderProxy(Interfaces.ConsoleService.ConsoleChannel.Default, ApplicationInfo));
                _channel = _dataSourceTrunk.GetInterface<IChannelBuilder>(DataSourceInterfaces.CHANNEL_BUILDER.ToString()).BuildChannel("Profiler");
                return _dataSourceTrunk;
            }
        }

        /// <summary>
        /// Made with the data-source trunk, whose every frame it computes.
        /// </summary>
        private ResultEngineCLT ResultEngine =>
            _resultEngine ?? (_resultEngine = new ResultEngineCLT(DataSourceTrunk, new ResultFactory(ApplicationInfo)));

        /// <summary>
        /// The result engine's settings and the data source's state, each under its own key.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            return new PersistentStateDictionary
            {
                { ResultPersistentState.Setting.ToString(), ResultEngine.GetState() },
                { DataSourceInterfaces.HardwareSettings.ToString(), DataSourceTrunk.GetState() },
                { ApplicationVersionState.ApplicationType.ToString(), ApplicationInfo.ApplicationType },
            };
        }

        /// <summary>
        /// Restores each section the state holds; a missing section leaves its settings as they are.
        /// </summary>
        public void SetState(IPersistentStateDictionary nodes)
        {
            if (nodes == null)
                return;

            if (nodes.TryGetValue(ResultPersistentState.Setting.ToString(), out IPersistentStateDictionary settings))
                ResultEngine.SetState(settings);
            if (nodes.TryGetValue(DataSourceInterfaces.HardwareSettings.ToString(), out IPersistentStateDictionary hardware))
                DataSourceTrunk.SetState(hardware);
        }

        /// <summary>
        /// Stops the frames and releases the camera.
        /// </summary>
        public void Dispose()
        {
            _dataSourceTrunk?.Dispose();
            _channel?.Dispose();
        }
    }
}

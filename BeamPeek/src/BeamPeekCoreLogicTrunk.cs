/*
 * Acts as the application's registry of components: each is looked up by string name, built on
 * first request and cached in the inherited interface dictionary, and the constructor seeds a few.
 * Components that need others resolve them through the same lookup, so asking for the result
 * translator builds the result engine, which builds the data source trunk with its finder and
 * remoting channel. The error log is shared with the hardware trunk. Saving and restoring state
 * fetch each component through that lookup, which creates any that were not yet built.
 */
namespace BeamPeek
{
    using System;
    using System.Collections.Generic;
    using BeamPeek.DataSource;
    using BeamPeek.Interfaces.Common;
    using BeamPeek.ResultEngine;
    using BeamPeekCommon;
    using BeamPeekHardware;
    using EvsaLix.Configuration;
    using EvsaLix.Application;
    using Fenreria.CausticSimulator;
    using Fenreria.Interfaces.Applications;
    using Fenreria.Interfaces.ConsoleService;
    using Fenreria.Interfaces.DataSource;
    using Fenreria.Interfaces.ResultEngine;
    using Fenreria.Interfaces.Setup;
    using Fenreria.Remoting;
    using Fenreria.Result.Factory;
    using Fenreria.Result.Translator;
    using Fenreria.Setup;
    using Fenreria.Shared;
    using Fenreria.TreePattern;
    using Fenreria.TreePattern.Interfaces;

    /// <summary>
    /// Implements IPersistent so the whole application state is saved and restored through GetState
    /// and SetState below.
    /// </summary>
    public class BeamPeekCoreLogicTrunk : CoreLogicTrunk, IPersistent
    {
        private IErrorLog m_ErrorLog;

        /// <summary>
        /// Kept in a field as well as in the dictionary, so a later request returns the same trunk
        /// even if its dictionary entry was removed.
        /// </summary>
        private BeamPeekHardwareCLT HardwareTrunk;

        private BeamPeekDataSourceCLT DataSourceTrunk;

        /// <summary>
        /// Set when the data source trunk is first built, from that trunk's channel builder.
        /// </summary>
        private IRemotingChannel channel;

        public BeamPeekCoreLogicTrunk()
        {
            // Created first so the same log instance can later be handed to the hardware trunk.
            m_ErrorLog = new ErrorLog();
            this.AddInterfaceX("ERROR_LOG", m_ErrorLog);
            ApplicationInfo = EvsaLix.Application.EvsaLixApplication.FindApplicationInfo();
            WrapperLoggerFactory = new AppLoggerFactoryWrapper();
            // Written straight into the dictionary, which bypasses the AddInterfaceX override.
            this._interfaceDict["IAppLoggerFactory"] = this.WrapperLoggerFactory;
            // Runs last, so the PointSelector it creates receives this object with ApplicationInfo
            // and the logger wrapper already set.
            ConfigureSettings();
        }

        public IApplicationInfo ApplicationInfo { get; }

        public AppLoggerFactoryWrapper WrapperLoggerFactory { get; }

        private BeamPeek.ResultEngine.CausticResultEngineCLT _resultEngine;

        private ResultTranslatorCLT _resultTranslator;


        public override object GetInterfaceX(string interfaceX)
        {
            // Only names not yet registered are built here; registered names go straight to the
            // base lookup at the end.
            if (!this._interfaceDict.ContainsKey(interfaceX))
            {
                // The device GUID name maps to the application info and returns at once, without
                // reaching the shared registration step.
                if (interfaceX == ApplicationInterfaces.DeviceGUID.ToString())
                {
                    this.AddInterfaceX(interfaceX, ApplicationInfo);
                    return ApplicationInfo;
                }

                object interfaceRef = null;

                if (interfaceX == "HARDWARE_TRUNK")
                {
                    // A trunk that exists but lost its dictionary entry is returned as is, without
                    // being registered again.
                    if (this.HardwareTrunk != null)
                    {
                        return this.HardwareTrunk;
                    }

                    this.HardwareTrunk = new BeamPeekHardware.BeamPeekHardwareCLT();
                    this.HardwareTrunk.AddInterfaceX("ERROR_LOG", m_ErrorLog);
                    interfaceRef = this.HardwareTrunk;
                }

                if (interfaceX == "DATASOURCE_TRUNK")
                {
                    if (this.DataSourceTrunk != null)
                    {
                        return this.DataSourceTrunk;
                    }

                    // The field must be set before ConfigureDataSourceTrunk runs, because that
                    // method reads the field and not its argument.
                    this.DataSourceTrunk = new BeamPeek.DataSource.BeamPeekDataSourceCLT(this);
                    ConfigureDataSourceTrunk(this.DataSourceTrunk);
                    interfaceRef = this.DataSourceTrunk;
                }

                if (interfaceX == "RESULT_ENGINE")
                {
                    if (this._resultEngine != null)
                        return this._resultEngine;

                    // Resolving DATASOURCE_TRUNK here builds and registers that trunk first if it
                    // does not exist yet.
                    this._resultEngine = new BeamPeek.ResultEngine.CausticResultEngineCLT(
                        this.GetInterfaceX("DATASOURCE_TRUNK") as ICoreLogicTrunk,
                        new ResultFactory(this.ApplicationInfo));
                    interfaceRef = this._resultEngine;
                }

                if (interfaceX == "RESULT_TRANSLATOR")
                {
                    if (this._resultTranslator != null)
                        return this._resultTranslator;

                    // This makes the build chain translator, then result engine, then data source
                    // trunk, each created only once.
                    this._resultTranslator = new ResultTranslatorCLT(
                        this.GetInterfaceX("RESULT_ENGINE") as ISupportInterfaceX);
                    interfaceRef = this._resultTranslator;
                }

                
                // Each of these blocks creates an object bound to this trunk; it is reused
                // afterwards only because it is registered at the end.
                if (interfaceX == "CONNECTION_INITIALIZER")
                {
                    interfaceRef = new ConnectionInitializer(this);
                }

                if (interfaceX == "WAVELENGTH_CONFIG")
                {
                    interfaceRef = new WavelengthConfig(this);
                }

                if (interfaceX == "BEAMWIDTH_BASIS_CONFIG")
                {
                    interfaceRef = new BeamwidthBasisConfig(this);
                }

                if (interfaceX == "SAVE_LOAD")
                {
                    interfaceRef = new BeamPeekSaveLoad(this);
                }

                // Reads the DataSourceTrunk field directly; the point selector that the constructor
                // adds builds the result engine and with it the data source trunk, so it is set.
                if (interfaceX == BeamPeekInterfaces.CAUSTIC_SIMULATOR.ToString())
                {
                    interfaceRef = new CausticSimulator(
                                DataSourceTrunk.GetInterface<ISourceSelectConnect>(
                                    DataSourceInterfaces.SOURCE_SELECT_CONNECT.ToString()));
                }

                if (interfaceX == BeamPeekCommon.BeamPeekInterfaces.PERSISTER.ToString())
                {
                    interfaceRef = new Persister(this);
                }

                // The constructor normally seeds this entry, so this block runs only after that
                // entry has been removed.
                if (interfaceX == "POINT_SELECTOR")
                {
                    interfaceRef = new PointSelector(this);
                }

                // For an unrecognised name interfaceRef is still null, and the override below
                // removes instead of storing, so nothing is cached and the base lookup decides the
                // result.
                this.AddInterfaceX(interfaceX, interfaceRef);
            }

            return base.GetInterfaceX(interfaceX);
        }

        public override void AddInterfaceX(string interfaceX, object o)
        {
            if (string.IsNullOrEmpty(interfaceX))
            {
                throw new ArgumentException("Empty or Null arguments are not valid in AddInterfaceX()");
            }

            // Null deletes the entry; GetInterfaceX relies on this so unknown names leave no null
            // entries behind.
            if (o == null)
            {
                this._interfaceDict.Remove(interfaceX);
                return;
            }

            base.AddInterfaceX(interfaceX, o);
        }


        private void ConfigureDataSourceTrunk(ICoreLogicTrunk dsTrunk)
        {
            // The finder wraps a console-channel proxy in BeamPeekDataSourceFinder, which narrows
            // enumeration to the listed camera models unless the registry allows any camera.
            DataSourceTrunk.AddInterfaceX(DataSourceInterfaces.DS_FINDER.ToString(), new BeamPeekDataSourceFinder(new DataSourceFinderProxy(ConsoleChannel.Default, ApplicationInfo)));
            var channelClient = DataSourceTrunk.GetInterface<IChannelBuilder>("CHANNEL_BUILDER");
            channel = channelClient.BuildChannel("BeamPeek");
        }

        private void ConfigureSettings()
        {
            // MAIN_APPLICATION is written on every call, while an existing PROCESS entry stops the
            // process API and point selector from being created again.
            this._interfaceDict["MAIN_APPLICATION"] = this;

            if (this._interfaceDict.ContainsKey("PROCESS"))
            {
                return;
            }

            this._interfaceDict["PROCESS"] = new ProcessAPI();
            this._interfaceDict["POINT_SELECTOR"] = new PointSelector(this);
        }

        public IPersistentStateDictionary GetState()
        {
            // The result engine's settings sit one level deeper, under Setting inside a
            // ResultEngine node; the hardware, wavelength and data source states sit at the top
            // level next to the name and version entries.
            var state = new PersistentStateDictionary();
            IPersistentStateDictionary resultEngine = new PersistentStateDictionary();
            // Each lookup builds its component if needed, so saving can create the whole component
            // chain.
            resultEngine.Add(ResultPersistentState.Setting.ToString(), (this.GetInterfaceX("RESULT_ENGINE") as IPersistent).GetState());
            state.Add(BeamPeekStates.ResultEngine.ToString(), resultEngine);
            state.Add(DataSourceInterfaces.HardwareSettings.ToString(), (this.GetInterfaceX(BeamPeekInterfaces.HARDWARE_TRUNK.ToString()) as IPersistent).GetState());
            state.Add(BeamPeekStates.WavelengthConfig.ToString(), (this.GetInterfaceX(BeamPeekInterfaces.WAVELENGTH_CONFIG.ToString()) as IPersistent).GetState());
            state.Add("DATA_SOURCE_MANAGER", (this.GetInterfaceX("DATASOURCE_TRUNK") as IPersistent).GetState());
            state.Add("ApplicationName", ApplicationTypes.BeamPeek);
            // Version values are read from a fresh FindApplicationInfo call, not from the
            // ApplicationInfo property.
            state.Add("ApplicationVersion", EvsaLixApplication.FindApplicationInfo().VersionInfo.Version);
            state.Add("StateVersion", EvsaLixApplication.FindApplicationInfo().VersionInfo.FileVersion);
            state.Add(ApplicationVersionState.ApplicationType.ToString(), ApplicationTypes.BeamPeek);
            return state;
        }

        public void SetState(IPersistentStateDictionary nodes)
        {
            // A null state is ignored, and so is any absent key, which leaves that component
            // unchanged.
            if (nodes == null)
            {
                return;
            }

            // The result engine is restored first, and building it also builds the data source
            // trunk. Only three of the entries GetState writes are read back here; the data source
            // manager and version entries are not.
            if (nodes.ContainsKey(BeamPeekStates.ResultEngine.ToString()))
            {
                var resultEngineNode = nodes[BeamPeekStates.ResultEngine.ToString()] as IPersistentStateDictionary;
                if (resultEngineNode != null)
                {
                    if (resultEngineNode.ContainsKey(ResultPersistentState.Setting.ToString()))
                    {
                        (this.GetInterfaceX("RESULT_ENGINE") as IPersistent)?.SetState(resultEngineNode[ResultPersistentState.Setting.ToString()] as IPersistentStateDictionary);
                    }
                }
            }

            if (nodes.ContainsKey(DataSourceInterfaces.HardwareSettings.ToString()))
            {
                (this.GetInterfaceX(BeamPeekInterfaces.HARDWARE_TRUNK.ToString()) as IPersistent)?.SetState(nodes[DataSourceInterfaces.HardwareSettings.ToString()] as IPersistentStateDictionary);
            }
            if (nodes.ContainsKey(BeamPeekStates.WavelengthConfig.ToString()))
            {
                (this.GetInterfaceX(BeamPeekInterfaces.WAVELENGTH_CONFIG.ToString()) as IPersistent)?.SetState(nodes[BeamPeekStates.WavelengthConfig.ToString()] as IPersistentStateDictionary);
            }
        }
    }
}

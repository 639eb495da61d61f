/*
 * Wires a core logic trunk into a composition graph: a root trunk of type T is created, sub-trunks
 * are looked up from it by string labels taken from enum values, and each service interface is
 * registered as a delegate that fetches its object from the matching sub-trunk. Compose builds a
 * TrunkFactory that maps each CoreLogicType to a sub-trunk getter. It registers that factory and
 * the root trunk as instances, then calls the per-area Configure methods. Each service
 * registration in those methods is a lambda, so no lookup happens while registering. The lazily
 * cached trunk properties are read only when the graph invokes a delegate, and resolution depends
 * on the root trunk exposing the named interfaces.
 */
using EvsaLix.Composition;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.Logger;
using Fenreria.Interfaces.PowerMeter;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client;
using Fenreria.UI.Client.Controllers;
using SimpleInjector;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Configuration;
using ISupportGetInterfaceX = Fenreria.TreePattern.Interfaces.ISupportGetInterfaceX;



namespace Fenreria.UI.Shell.Composition
{
    /// <summary>
    /// Requires a parameterless constructor on T so the configurator can build its own root trunk,
    /// and each configurator instance creates exactly one T.
    /// </summary>
    public class TrunkDependencyConfigurator<T> : ICompositionSource where T : ICoreLogicTrunk, new()
    {
        public T Trunk { get; }

        public TrunkDependencyConfigurator()
        {
            Trunk = new T();
        }

        #region Trunks

        /// <summary>
        /// The caching pattern used by the trunk properties below: the ?? assignment stores the
        /// first non-null lookup result, so a null result is not remembered and the lookup is
        /// retried on the next access.
        /// </summary>
        private ISupportInterfaceX _dsTrunk;
        public ISupportInterfaceX DataSourceTrunk =>
            _dsTrunk ?? (_dsTrunk = Trunk.GetInterface<ISupportInterfaceX>(DataSourceInterfaces.ISupportInterfaceX.ToString()));

        /// <summary>
        /// Uses the same ISourceSelectConnect label that ConfigureDataSourceServices resolves as
        /// the ISourceSelectConnect service, so the object under that label is treated both as a
        /// sub-trunk and as the service.
        /// </summary>
        private ISupportInterfaceX _sourceSelectTrunk;
        public ISupportInterfaceX SourceSelectTrunk =>
            _sourceSelectTrunk ?? (_sourceSelectTrunk = DataSourceTrunk.GetInterface<ISupportInterfaceX>(DataSourceInterfaces.ISourceSelectConnect.ToString()));

        /// <summary>
        /// Typed as object and taken from the result engine sub-trunk, so the first read also
        /// forces ResultEngineTrunk to resolve; the same label yields IPartitionManager in
        /// ConfigureResultEngineServices.
        /// </summary>
        private object _partitionManagerTrunk;
        public object PartitionManagerTrunk =>
            _partitionManagerTrunk ?? (_partitionManagerTrunk = ResultEngineTrunk.GetInterface<object>(ResultEngineInterfaces.IProcessPartitionManagerTrunkLabel.ToString()));

        private ISupportInterfaceX _resultTranslatorTrunk;
        public ISupportInterfaceX ResultTranslatorTrunk =>
            _resultTranslatorTrunk ?? (_resultTranslatorTrunk = Trunk.GetInterface<ISupportInterfaceX>(ResultEngineInterfaces.ResultTranslatorTrunk.ToString()));

        private ISupportInterfaceX _resultEngineTrunk;
        public ISupportInterfaceX ResultEngineTrunk =>
            _resultEngineTrunk ?? (_resultEngineTrunk = Trunk.GetInterface<ISupportInterfaceX>(ResultEngineInterfaces.RESULT_ENGINE.ToString()));

        /// <summary>
        /// Not cached: each read repeats the lookup through DataSourceTrunk, and the result can be
        /// null, which the callers below handle differently.
        /// </summary>
        public ISupportInterfaceX RawDataSourceTrunk => DataSourceTrunk.GetInterface<ISupportInterfaceX>(RawDataSourceInterfaces.ISupportInterfaceX.ToString());

        /// <summary>
        /// Falls back to a NoOpTrunk when the raw data source sub-trunk is null or returns null for
        /// the power meter label. For example, with RawDataSourceTrunk null the ?. yields null and
        /// the ?? supplies a NoOpTrunk. It is also uncached, so a new NoOpTrunk is built on each
        /// such read.
        /// </summary>
        public ISupportGetInterfaceX PowerMeterTrunk => RawDataSourceTrunk?.GetInterface<ISupportGetInterfaceX>(PowerMeterInterfaces.ISupportInterfaceX.ToString()) ?? new NoOpTrunk();

        private ISupportInterfaceX _loggerTrunk;
        public ISupportInterfaceX LoggerTrunk =>
            _loggerTrunk ?? (_loggerTrunk = Trunk.GetInterface<ISupportInterfaceX>(LoggerInterfaces.ILoggerTrunk.ToString()));

        #endregion

        public void Compose(CompositionGraph compositionGraph, IConfiguration configuration)
        {
            // The factory only stores the delegates passed below, and no sub-trunk is looked up
            // until one of them is invoked.
            var trunks = new TrunkFactory(compositionGraph);

            trunks.Register(CoreLogicType.Process, () => Trunk);
            trunks.Register(CoreLogicType.Logger, () => LoggerTrunk);
            trunks.Register(CoreLogicType.DataSource, () => DataSourceTrunk);
            // Uses TryGetInterface instead of PowerMeterTrunk. When RawDataSourceTrunk is null,
            // null == true is false, and when TryGetInterface reports failure the condition is
            // also false, so both cases give a NoOpTrunk.
            trunks.Register(CoreLogicType.PowerMeter, () => RawDataSourceTrunk?.TryGetInterface(PowerMeterInterfaces.ISupportInterfaceX.ToString(), out object powerMeterTrunk) == true ? powerMeterTrunk : new NoOpTrunk());
            // Unlike the typed raw data source registrations in ConfigureRawDataSourceServices,
            // this factory entry never hands out null.
            trunks.Register(CoreLogicType.RawDataSource, () => RawDataSourceTrunk ?? new NoOpTrunk());
            trunks.Register(CoreLogicType.ResultEngine, () => ResultEngineTrunk);
            trunks.Register(CoreLogicType.ResultTranslator, () => ResultTranslatorTrunk);
            trunks.Register(CoreLogicType.PartitionManager, () => PartitionManagerTrunk);
            trunks.Register(CoreLogicType.SourceSelect, () => SourceSelectTrunk);
            // Makes the factory and the root trunk resolvable from the graph themselves, alongside
            // the services registered below.
            compositionGraph.RegisterInstance<ITrunkFactory>(trunks);
            compositionGraph.RegisterInstance<ICoreLogicTrunk>(Trunk);

            // These calls only add delegates, so their order triggers no trunk lookups.
            ConfigureMainServices(compositionGraph);
            ConfigureDataSourceServices(compositionGraph);
            ConfigureRawDataSourceServices(compositionGraph);
            ConfigureResultEngineServices(compositionGraph);
            ConfigureResultTranslatorServices(compositionGraph);
            ConfigureLoggerServices(compositionGraph);
            ConfigurePowerMeterServices(compositionGraph);
        }

        /// <summary>
        /// Every registration happens in Compose, so this second phase adds nothing.
        /// </summary>
        public void Configure(CompositionGraph compositionGraph, IConfiguration configuration)
        {

        }

        private void ConfigureMainServices(CompositionGraph compositionGraph)
        {
            // Read directly from the root trunk rather than from a sub-trunk.
            compositionGraph.RegisterSingleton<IPersistSettings>(() => Trunk.GetInterface<IPersistSettings>(PersisterInterfaces.IPersistSettings.ToString()));
        }

        private void ConfigurePowerMeterServices(CompositionGraph compositionGraph)
        {
            // Registered with Register rather than RegisterSingleton, and PowerMeterTrunk is
            // uncached, so each invocation re-runs the raw data source and power meter lookups.
            // With no power meter, these calls go to a NoOpTrunk.
            compositionGraph.Register<IPowerMeter>(() => PowerMeterTrunk.GetInterface<IPowerMeter>(PowerMeterInterfaces.PowerMeter.ToString()));
            compositionGraph.Register<IPowerMeterEnumerator>(() => PowerMeterTrunk.GetInterface<IPowerMeterEnumerator>(PowerMeterInterfaces.PowerMeterEnumerator.ToString()));
            compositionGraph.Register<IPowerMeterSelectConnect>(() => PowerMeterTrunk.GetInterface<IPowerMeterSelectConnect>(PowerMeterInterfaces.PowerMeterSelectConnect.ToString()));
            // Derived from the select-connect interface, so the info returned is whatever
            // SelectedPowerMeterInfo holds when the delegate runs.
            compositionGraph.Register<IPMInfo>(() => PowerMeterTrunk.GetInterface<IPowerMeterSelectConnect>(PowerMeterInterfaces.PowerMeterSelectConnect.ToString()).SelectedPowerMeterInfo);
        }

        private void ConfigureDataSourceServices(CompositionGraph compositionGraph)
        {
            compositionGraph.RegisterSingleton<IDataSourceFinder>(() => { return DataSourceTrunk.GetInterface<IDataSourceFinder>(DataSourceInterfaces.IDataSourceFinder.ToString()); });
            compositionGraph.RegisterSingleton<ISourceSelectConnect>(() => { return DataSourceTrunk.GetInterface<ISourceSelectConnect>(DataSourceInterfaces.ISourceSelectConnect.ToString()); });
            // Read from the select-connect object rather than its own label, so it is whatever
            // DataSourceInfo holds when the delegate runs.
            compositionGraph.RegisterSingleton<IDSInfo>(() => { return DataSourceTrunk.GetInterface<ISourceSelectConnect>(DataSourceInterfaces.ISourceSelectConnect.ToString()).DataSourceInfo; });
            compositionGraph.RegisterSingleton<IManageFrameComputers>(() => { return DataSourceTrunk.GetInterface<IManageFrameComputers>(DataSourceInterfaces.IManageFrameComputers.ToString()); });
            // Uses the same IManageFrameComputers label as the line above, so the one object under
            // that label has to implement both interfaces.
            compositionGraph.RegisterSingleton<IManageFrameComputersImmediate>(() => { return DataSourceTrunk.GetInterface<IManageFrameComputersImmediate>(DataSourceInterfaces.IManageFrameComputers.ToString()); });
            compositionGraph.RegisterSingleton<ISourceStartStop>(() => { return DataSourceTrunk.GetInterface<ISourceStartStop>(DataSourceInterfaces.ISourceStartStopTrunk.ToString()); });
            compositionGraph.RegisterSingleton<IConsumer>(() => { return DataSourceTrunk.GetInterface<IConsumer>(DataSourceInterfaces.IHandleIncoming.ToString()); });
            compositionGraph.RegisterSingleton<IFrameBuffer>(() => { return DataSourceTrunk.GetInterface<IFrameBuffer>(DataSourceInterfaces.IFrameBufferTrunk.ToString()); });
            compositionGraph.RegisterSingleton<ICapture>(() => { return DataSourceTrunk.GetInterface<ICapture>(DataSourceInterfaces.ICaptureTrunk.ToString()); });
            compositionGraph.RegisterSingleton<IProcessor>(() => { return DataSourceTrunk.GetInterface<IProcessor>(DataSourceInterfaces.IDSProcessorTrunk.ToString()); });
            compositionGraph.RegisterSingleton<IUltracal>(() => { return DataSourceTrunk.GetInterface<IUltracal>(DataSourceInterfaces.IUltracal.ToString()); });
            compositionGraph.RegisterSingleton<IVideoTrigger>(() => { return DataSourceTrunk.GetInterface<IVideoTrigger>(DataSourceInterfaces.IDataSourceHW2CoreLogicTrigger.ToString()); });
            compositionGraph.RegisterSingleton<IChannelBuilder>(() => { return DataSourceTrunk.GetInterface<IChannelBuilder>(DataSourceInterfaces.IChannelBuilderTrunk.ToString()); });
            compositionGraph.RegisterSingleton<IConsoleChannel>(() => { return DataSourceTrunk.GetInterface<IConsoleChannel>(DataSourceInterfaces.IConsoleChannel.ToString()); });
        }

        private void ConfigureLoggerServices(CompositionGraph compositionGraph)
        {
            compositionGraph.RegisterSingleton<ILogger>(() =>
            {
                // The logger is found under LoggerInterfaces.LoggerTrunk inside the sub-trunk that
                // LoggerTrunk obtained through ILoggerTrunk, and the two labels differ.
                return LoggerTrunk.GetInterface<ILogger>(LoggerInterfaces.LoggerTrunk.ToString());
            });

            compositionGraph.RegisterSingleton<ILoggerSubscription>(() =>
            {
                return LoggerTrunk.GetInterface<ILoggerSubscription>(LoggerInterfaces.IPipeLoggerSubscriptionTrunkLabel.ToString());
            });

            compositionGraph.RegisterSingleton<IPartitionLogger>(() =>
            {
                return LoggerTrunk.GetInterface<IPartitionLogger>(LoggerInterfaces.IPartitionLoggerTrunkLabel.ToString());
            });
        }

        private void ConfigureRawDataSourceServices(CompositionGraph compositionGraph)
        {
            // These four delegates read RawDataSourceTrunk without the null guard used for the
            // factory entry, so the raw data source sub-trunk must exist when they run. Each call
            // repeats the uncached lookup and passes DataSourceLifestyle.Current as the lifestyle.
            compositionGraph.Register<IEGB>(() => RawDataSourceTrunk.GetInterface<IEGB>(RawDataSourceInterfaces.IEGB.ToString()), DataSourceLifestyle.Current);
            compositionGraph.Register<IRawDataSourceLicense>(() => RawDataSourceTrunk.GetInterface<IRawDataSourceLicense>(RawDataSourceInterfaces.IRawDataSourceLicense.ToString()), DataSourceLifestyle.Current);
            compositionGraph.Register<IRawDataSource>(() => RawDataSourceTrunk.GetInterface<IRawDataSource>(RawDataSourceInterfaces.IRawDataSourceTrunk.ToString()), DataSourceLifestyle.Current);
            compositionGraph.Register<ITrigger>(() => RawDataSourceTrunk.GetInterface<ITrigger>(RawDataSourceInterfaces.ITrigger.ToString()), DataSourceLifestyle.Current);
        }

        private void ConfigureResultEngineServices(CompositionGraph compositionGraph)
        {
            compositionGraph.RegisterSingleton<IPartitionManager>(() => ResultEngineTrunk.GetInterface<IPartitionManager>(ResultEngineInterfaces.IProcessPartitionManagerTrunkLabel.ToString()));
            compositionGraph.RegisterSingleton<IResultFactory>(() => ResultEngineTrunk.GetInterface<IResultFactory>(ResultEngineInterfaces.IResultFactoryTrunk.ToString()));
            compositionGraph.RegisterSingleton<IProgrammableSettingsContainer>(() => ResultEngineTrunk.GetInterface<IProgrammableSettingsContainer>(ResultEngineInterfaces.ICalculationSettings.ToString()));
            // Uses the same ICalculationSettings label as the line above, so one object has to
            // serve as both settings containers.
            compositionGraph.RegisterSingleton<ICalculationSettingsContainer>(() => ResultEngineTrunk.GetInterface<ICalculationSettingsContainer>(ResultEngineInterfaces.ICalculationSettings.ToString()));
            compositionGraph.RegisterSingleton<IMasterStatistic>(() => ResultEngineTrunk.GetInterface<IMasterStatistic>(ResultEngineInterfaces.IMasterStatistic.ToString()));
            compositionGraph.RegisterSingleton<IMonitorProcesses>(() => ResultEngineTrunk.GetInterface<IMonitorProcesses>(ResultEngineInterfaces.IMonitorProcesses.ToString()));
            compositionGraph.RegisterSingleton<IManageProgrammableSettings>(() => ResultEngineTrunk.GetInterface<IManageProgrammableSettings>(ResultEngineInterfaces.IManageProgrammableSettings.ToString()));
            compositionGraph.RegisterSingleton<ICursor>(() => ResultEngineTrunk.GetInterface<ICursor>(ResultEngineInterfaces.ICursorTrunk.ToString()));
            compositionGraph.RegisterSingleton<IOpticalScale>(() => ResultEngineTrunk.GetInterface<IOpticalScale>(ResultEngineInterfaces.IOpticalScale.ToString()));
            compositionGraph.RegisterSingleton<IAutoAperture>(() => ResultEngineTrunk.GetInterface<IAutoAperture>(ResultEngineInterfaces.IAutoApertureTrunk.ToString()));
            compositionGraph.RegisterSingleton<IManualAperture>(() => ResultEngineTrunk.GetInterface<IManualAperture>(ResultEngineInterfaces.IManualAperture.ToString()));
        }

        private void ConfigureResultTranslatorServices(CompositionGraph compositionGraph)
        {
            // The translator sub-trunk object itself is the translator, and the cast throws
            // InvalidCastException if it does not implement IResultTranslator.
            compositionGraph.RegisterSingleton<IResultTranslator>(() => (IResultTranslator)ResultTranslatorTrunk);
            compositionGraph.RegisterSingleton<IEnumerateResultNames>(() => ResultTranslatorTrunk.GetInterface<IEnumerateResultNames>(ResultTranslatorInterfaces.IEnumerateResultNamesTrunkLabel.ToString()));
            // No type argument is given, so the registration type is inferred from the delegate as
            // the concrete TranslationSettings class.
            compositionGraph.RegisterSingleton(() => ResultTranslatorTrunk.GetInterface<TranslationSettings>(ResultTranslatorInterfaces.ITranslationSettingsTrunkLabel.ToString()));
            // Shares the translation settings label, so ITranslatorState is expected from the same
            // object as TranslationSettings.
            // Wraps the same cast translator trunk. This needs the same IResultTranslator
            // implementation as the registration above.
            compositionGraph.RegisterSingleton<ITranslationProvider>(() => new TrunkTranslationProvider((IResultTranslator)ResultTranslatorTrunk));
        }
    }
}

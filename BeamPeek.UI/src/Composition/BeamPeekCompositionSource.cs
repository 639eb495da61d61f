/*
 * Wires the application into a composition graph. Compose builds one BeamPeekCoreLogicTrunk, runs
 * its connection initializer, then registers services that are looked up from that trunk by string
 * key, alongside UI classes the graph builds itself. Most registrations are factory delegates that
 * call GetInterfaceX or GetInterface on the trunk or on one of four sub-trunks (data source,
 * result engine, result translator, hardware), which the private properties fetch from _bpTrunk on
 * each access. The private Register helpers split the work by area. Compose ends by loading shell
 * assemblies whose file names match BeamPeek.UI*.dll, and Configure is empty, so all registration
 * happens in Compose.
 */
using System.Linq;
using System.Text.RegularExpressions;
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.Common;
using BeamPeek.Interfaces.DataSource;
using BeamPeek.Interfaces.Hardware;
using BeamPeek.Interfaces.ResultEngine;
using BeamPeek.Persistance.UI;
using BeamPeek.UI.Loaders;
using BeamPeek.UI.Templates;
using BeamPeek.UI.ViewModels;
using EvsaLix.Composition;
using EvsaLix.Extensions;
using EvsaLix.UI;
using EvsaLix.UI.Adapters;
using EvsaLix.UI.BeamDisplay;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Report;
using EvsaLix.UI.Results;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.Views;
using Microsoft.Extensions.Configuration;
using SimpleInjector;
using Fenreria.Interfaces.ConsoleService;
using Fenreria.Interfaces.DataServer;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Interfaces.Setup;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.UI.Client;
using Fenreria.UI.Client.BeamDisplay;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.Results;

using BeamPeekResultInterfaces = BeamPeek.Interfaces.ResultEngine.BeamPeekResultEngineInterfaces;

namespace BeamPeek.UI.Composition
{    
    public class BeamPeekCompositionSource : ICompositionSource
    {        
        /// <summary>
        /// Set in Compose and read by the registration delegates and the sub-trunk properties when
        /// they run, so those depend on Compose having set it first.
        /// </summary>
        private BeamPeekCoreLogicTrunk _bpTrunk;
        public void Compose(CompositionGraph graph, IConfiguration configuration)
        {
            _bpTrunk = new BeamPeekCoreLogicTrunk();
            // The initializer is fetched by its string key and Initialize runs here, before any
            // registration, so the trunk is initialized ahead of every service the graph later
            // hands out from it.
            var initializer = _bpTrunk.GetInterfaceX( "CONNECTION_INITIALIZER") as IConnectionInitializer;
            initializer.Initialize();

            // ICoreLogicTrunk resolves to the same trunk object built above, which
            // BeamPeekTrunkFactory later receives in RegisterLoaders.
            graph.RegisterSingleton<ICoreLogicTrunk>(() =>
            {
                return _bpTrunk;
            });  
            graph.RegisterSingleton<IPersistSettings>(() =>
            {
                return _bpTrunk.GetInterface<IPersistSettings>( "PERSISTER");
            }); 
            graph.RegisterSingleton<IBeamwidthBasisConfig>(() =>
            {
                return _bpTrunk.GetInterfaceX(  "BEAMWIDTH_BASIS_CONFIG") as IBeamwidthBasisConfig;
            }); 
            graph.RegisterSingleton<IWavelengthConfig>(() =>
            {
                return _bpTrunk.GetInterfaceX( "WAVELENGTH_CONFIG") as IWavelengthConfig;
            });  
            graph.RegisterSingleton<IBeamPeekSaveLoad>(() =>
            {
                return _bpTrunk.GetInterfaceX(  "SAVE_LOAD") as IBeamPeekSaveLoad;
            }); 
            // Unlike its neighbors, this maps to a class the graph builds, not to an object taken
            // from the trunk.
            graph.RegisterSingleton<IReportGenerator, BeamPeekReportGenerator>();
            graph.RegisterSingleton<IErrorLog>(() =>
            {
                return _bpTrunk.GetInterfaceX( "ERROR_LOG") as IErrorLog;
            }); 

            RegisterDataSourceCLT(graph);
            RegisterResultCLT(graph);
            RegisterHardwareCLT(graph);
            RegisterLoaders(graph);          
            RegisterViewModels( graph);
            RegisterPersistence(graph);

            graph.RegisterSingleton<IDisplayExporter, DisplayExporter>();

            // Runs after all registrations; the Wildcard ignores case, so a file such as
            // beampeek.ui.views.dll matches as well as BeamPeek.UI.Views.dll.
            graph.LoadShellAssemblies(configuration, new Wildcard("BeamPeek.UI*.dll", RegexOptions.IgnoreCase));
        }

        private void RegisterPersistence( CompositionGraph graph )
        {
            // The persistence services the shell does not register: state broadcasting, the
            // persister selector (which the host builder decorates) and the disk.
            graph.RegisterSingleton<IStateBroadcaster, StateBroadcaster>();
            graph.RegisterSingleton<IPersisterSelector, PersisterSelector>();
            // The default file system object is registered as a ready instance, so no delegate or
            // constructor runs for it.
            graph.RegisterInstance<IFileSystem>(System.IO.FileSystem.Default);
            graph.RegisterSingleton<IFileOperationHandler, BeamPeekDataPlaybackFileOperationHandler>();
            graph.RegisterSingleton<IFileProxy, BeamPeekPersistenceManager>();
            // The tracker gets the IFileProxy (BeamPeekPersistenceManager) and the
            // IPersisterSelector as the graph resolves them, plus the literal RecentDataFiles; the
            // delegate resolves both only when the tracker is first requested.
            graph.RegisterSingleton<IFileTracker>( () => { return new FileTracker( graph.GetInstance<IFileProxy>(), graph.GetInstance<IPersisterSelector>(), "RecentDataFiles"); } );
        }

        private void RegisterResultCLT( CompositionGraph graph )
        {
            // ResultTranslator fetches the translator sub-trunk afresh on each access; the as cast
            // yields null when that object does not implement IResultTranslator.
            graph.RegisterSingleton<IResultTranslator>(()=> { return ResultTranslator as IResultTranslator; });
            // Enum ToString here and nameof elsewhere both produce the member name, so either form
            // gives the same lookup key string.
            graph.RegisterSingleton<IEnumerateResultNames>(() => { return ResultTranslator.GetInterfaceX(ResultTranslatorInterfaces.ENUMERATOR.ToString()) as IEnumerateResultNames; });
            graph.RegisterSingleton<EvsaLix.Results.Translation.TranslationSettings>(()=> { return ResultTranslator.GetInterface<EvsaLix.Results.Translation.TranslationSettings>(ResultTranslatorInterfaces.ITranslationSettingsTrunkLabel.ToString()); });
            // ITranslatorState (a second name of the translation settings) is nowhere in the tree and
            // nothing takes it: not registered (as in 026's TrunkDependencyConfigurator).
            // The provider wraps the translator directly instead of taking the registered
            // IResultTranslator, so it does not depend on that registration.
            graph.RegisterSingleton<EvsaLix.Results.Translation.ITranslationProvider>(() => { return new BeamPeekTranslationProvider(ResultTranslator as IResultTranslator); });
            
            // Each result-engine service below is a separate keyed lookup on the sub-trunk, for
            // example PARTITION_MANAGER for the partition manager.
            graph.RegisterSingleton<IPartitionManager>(()=>{ return ResultEngine.GetInterfaceX( ResultEngineInterfaces.PARTITION_MANAGER.ToString()) as IPartitionManager; });
            graph.RegisterSingleton<IMonitorProcesses>(()=>{ return ResultEngine.GetInterfaceX(  ResultEngineInterfaces.ProcessorMonitor.ToString()) as IMonitorProcesses; });
            // The one ResultsProvider registration r is added under three interfaces in the
            // callback, so IResultsProvider, IResultDisplayProvider and
            // IResultDisplayInfoProvider2 share a single ResultsProvider object.
            graph.AddRegistration<ResultsProvider>(Lifestyle.Singleton, r =>
            {
                graph.AddRegistration<IResultsProvider>(r);
                graph.AddRegistration<IResultDisplayProvider>(r);
                graph.AddRegistration<IResultDisplayInfoProvider2>(r);
            });
            graph.RegisterSingleton<IResultFilter, BeamPeekResultsFilter>();
            // The decorator is registered for IResultsProvider only, so that service hands out
            // FilteringResultsProvider wrapped around the shared ResultsProvider, while the other
            // two interfaces from the same registration are not wrapped.
            graph.RegisterDecorator<IResultsProvider, FilteringResultsProvider>(Lifestyle.Singleton);
            graph.RegisterSingleton<ICursor>(()=>{ return ResultEngine.GetInterface<ICursor>(nameof( ResultEngineInterfaces.Cursor)); });
            graph.RegisterSingleton<IAutoAperture>(()=>{ return ResultEngine.GetInterface<IAutoAperture>(nameof(ResultEngineInterfaces.AUTO_APERTURE)); });
            graph.RegisterSingleton<IManualAperture>(()=>{ return ResultEngine.GetInterface<IManualAperture>(nameof(ResultEngineInterfaces.ManualAperture)); });
            // BeamPeekResultEngineInterfaces and its alias BeamPeekResultInterfaces name the same
            // enum, so keys written with either name come from one key set.
            graph.RegisterSingleton<IBeamPeekRunManager>( ()=>{ return ResultEngine.GetInterfaceX( BeamPeekResultEngineInterfaces.RUN_MANAGER.ToString()) as IBeamPeekRunManager; });
            graph.RegisterSingleton<ICausticDataManager>( ()=>{ return ResultEngine.GetInterfaceX(  BeamPeekResultEngineInterfaces.CAUSTIC_DATA_MANAGER.ToString()) as ICausticDataManager; });
            graph.RegisterSingleton<IBeamPeekFrameAnalyzer>( ()=>{ return ResultEngine.GetInterfaceX( BeamPeekResultInterfaces.FRAME_ANALYZER.ToString()) as IBeamPeekFrameAnalyzer; });
            graph.RegisterSingleton<IManageProgrammableSettings>(()=>{ return ResultEngine.GetInterface<IManageProgrammableSettings>(nameof(ResultEngineInterfaces.RESULT_SETTINGS)); });
            graph.RegisterSingleton<IFrameCapture>( ()=>{ return ResultEngine.GetInterfaceX( BeamPeekResultInterfaces.FRAME_CAPTURE.ToString()) as IFrameCapture; });
            graph.RegisterSingleton<IZGenerator>( ()=>{ return ResultEngine.GetInterfaceX(    BeamPeekResultInterfaces.Z_GENERATOR.ToString()) as IZGenerator; });
            
            graph.RegisterSingleton<IDamageCalculator>(()=>{ return ResultEngine.GetInterfaceX(  BeamPeekResultInterfaces.DAMAGE_CALCULATOR.ToString()) as IDamageCalculator; });
            graph.RegisterSingleton<IBPCurveFitNotifier>(()=>{ return ResultEngine.GetInterfaceX(BeamPeekResultInterfaces.CURVE_FIT_NOTIFIER.ToString()) as IBPCurveFitNotifier; });

        }

        /// <summary>
        /// Appends loader elements to one IUILoaderElement collection in the order written, so a
        /// consumer enumerating it meets RibbonLoader first and BeamMakerUILoader last.
        /// </summary>
        private static void RegisterLoaders( CompositionGraph graph )
        {
            graph.Collection.Append<IUILoaderElement, RibbonLoader>();
            graph.Collection.Append<IUILoaderElement, StatusItemsLoader>();
            graph.Collection.Append<IUILoaderElement, ViewsLoader>();
            graph.Collection.Append<IUILoaderElement, BeamDisplayLoader>();
            graph.Collection.Append<IUILoaderElement, RunDisplayLoader>();
            graph.Collection.Append<IUILoaderElement, PersistenceBackstageLoader>();
            graph.Collection.Append<IUILoaderElement, BeamPeekReportGroupLoader>();
            graph.Collection.Append<IUILoaderElement, OptionsUILoader>();
            graph.Collection.Append<IUILoaderElement, HelpUILoader>();
            
            // Uses Register rather than RegisterSingleton, so the controller takes the graph's
            // default lifestyle instead of being one shared instance.
            graph.Register<IDataSourceController, DataSourceController>();
            // The factory receives the ICoreLogicTrunk resolved from the graph, which is the
            // _bpTrunk object registered in Compose.
            graph.RegisterSingleton<ITrunkFactory>(() => new BeamPeekTrunkFactory(graph.GetInstance<ICoreLogicTrunk>()));
            
            graph.Collection.Append<IUILoaderElement, CausticSimulatorGroupLoader>();
            graph.Collection.Append<IUILoaderElement, BeamMakerUILoader>();
        }

        /// <summary>
        /// Registers view models as singletons the graph constructs itself, then adds
        /// BeamPeekShellFinalizer and BeamPeekDataLoadingBackgroundRunner as background runners.
        /// </summary>
        private static void RegisterViewModels( CompositionGraph graph )
        {
            graph.RegisterSingleton<ApplicationViewModel>();

            // Ribbon & other

            graph.RegisterSingleton<DeviceSelectionViewModel>();
            graph.RegisterSingleton<StartStopViewModel>();
            graph.RegisterSingleton<BasisWLSettingsViewModel>();
            // The other RegisterSingleton calls in this method use the class itself as the service
            // type; only the notifier is registered behind an interface.
            graph.RegisterSingleton<IBeamWidthBasisNotifier, BeamWidthBasisNotifier>();

            //Results
            graph.RegisterSingleton<ResultsViewModel>();

            // Displays

            Register2DBeamDisplay( graph );
            
            graph.RegisterSingleton<TempStatusesViewModel>();
            graph.RegisterSingleton< CausticDisplayViewModel>();
            // Run Ribbon Panel
            graph.RegisterSingleton<RunRibbonPanelViewModel>();
            graph.RegisterSingleton<RunViewModel>();
            graph.RegisterSingleton<ZLocationStepViewModel>();
            graph.RegisterSingleton<FrameQualityStepViewModel>();
            graph.RegisterSingleton<CausticSimulatorViewModel>();
            // Report
            graph.RegisterSingleton<BPReportViewModel>();
            
            // BPPersistence

            
            graph.RegisterSingleton<BeamPeekDataPersistenceViewModel>();
            
            graph.RegisterBackgroundRunner<BeamPeekShellFinalizer>();
            graph.RegisterBackgroundRunner<BeamPeekDataLoadingBackgroundRunner>();
        }

        private static void Register2DBeamDisplay( CompositionGraph graph )
        {
            // Built by hand from five services resolved on first request: the frame computer
            // manager from the data source sub-trunk, the cursor and both apertures from the
            // result engine, and IResultsProvider with its filtering decorator.
            graph.RegisterSingleton<IBeamDisplayAdapter>(() =>
            {
                return new FrameComputerBeamDisplayAdapter
                (
                    graph.GetInstance<IManageFrameComputersImmediate>(),
                    graph.GetInstance<ICursor>(),
                    graph.GetInstance<IResultsProvider>(),
                    graph.GetInstance<IAutoAperture>(),
                    graph.GetInstance<IManualAperture>()
                );
            });
            graph.RegisterSingleton<IBeamDisplaySettings, BeamDisplaySettings>();
            graph.RegisterSingleton<BeamDisplay2DViewModel>();
            graph.RegisterSingleton<BeamDisplay3DViewModel>();
        }

        /// <summary>
        /// The service type of each registration here is inferred from the delegate's return type,
        /// so the type argument of each GetInterface call decides what the graph registers.
        /// </summary>
        private void RegisterDataSourceCLT( CompositionGraph graph )
        {
            graph.RegisterSingleton( () => { return DataSourceCLT.GetInterface<IDataSourceFinder>(nameof( DataSourceInterfaces.DS_FINDER )); } );
            graph.RegisterSingleton(() => { return DataSourceCLT.GetInterface<IBeamPeekConnector>(nameof(BeamPeekDataSourceInterfaces.CONNECTOR)); });
            // Registers the DataSourceInfo member of the select-connect object under that member's
            // declared type, not the object itself; the object is looked up again when this is
            // first requested.
            graph.RegisterSingleton( () => { return DataSourceCLT.GetInterface<ISourceSelectConnect>(nameof(DataSourceInterfaces.SOURCE_SELECT_CONNECT)).DataSourceInfo; } );
            // The typeof overload registers the select-connect object itself under
            // ISourceSelectConnect explicitly.
            graph.RegisterSingleton(typeof(ISourceSelectConnect), () => { return DataSourceCLT.GetInterface<ISourceSelectConnect>(nameof(DataSourceInterfaces.SOURCE_SELECT_CONNECT)); }); //GROUP_SELECT_CONNECT
            // This and the next line both use the FRAME_COMPUTER_MANAGER key, asking for the plain
            // and the Immediate manager interfaces respectively.
            graph.RegisterSingleton(()=>{ return DataSourceCLT.GetInterface<IManageFrameComputers>(nameof( DataSourceInterfaces.FRAME_COMPUTER_MANAGER)); });
            graph.RegisterSingleton(()=>{ return DataSourceCLT.GetInterface<IManageFrameComputersImmediate>(nameof( DataSourceInterfaces.FRAME_COMPUTER_MANAGER)); });
            graph.RegisterSingleton(()=>{ return DataSourceCLT.GetInterface<ISourceStartStop>(nameof(DataSourceInterfaces.START_STOP_SOURCE)); });
            graph.RegisterSingleton(()=>{ return DataSourceCLT.GetInterface<IConsumer>(nameof( DataSourceInterfaces.CONSUMER )); });
            graph.RegisterSingleton(()=>{ return DataSourceCLT.GetInterface<ICapture>(nameof( DataSourceInterfaces.CAPTURE )); });
            graph.RegisterSingleton(()=>{ return DataSourceCLT.GetInterface<IProcessor>(nameof( DataSourceInterfaces.IDSProcessorTrunk )); });
            graph.RegisterSingleton(()=>{ return DataSourceCLT.GetInterface<IChannelBuilder>(nameof( DataSourceInterfaces.CHANNEL_BUILDER )); });            
            graph.RegisterSingleton(()=>{ return DataSourceCLT.GetInterface<IConsoleChannel>(nameof(DataSourceInterfaces.IConsoleChannel )); });
            graph.RegisterSingleton(()=>{ return DataSourceCLT.GetInterface<IFrameBuffer>(nameof( DataSourceInterfaces.FRAMEBUFFER )); });

        }

        private void RegisterHardwareCLT( CompositionGraph graph )
        {
            // Device and enumerator come from the hardware sub-trunk, each asked for by enum
            // member name through nameof.
            graph.RegisterSingleton(()=> { return HardwareTrunk.GetInterface<IBPDevice>(nameof(BeamPeekHardwareInterfaces.DEVICE) ); });
            graph.RegisterSingleton(()=> { return HardwareTrunk.GetInterface<IBPEnumerator>(nameof(BeamPeekHardwareInterfaces.ENUMERATOR) ); });

        }

        /// <summary>
        /// Empty: every registration is made in Compose.
        /// </summary>
        public void Configure( CompositionGraph compositionGraph, IConfiguration configuration )
        {
        }

        /// <summary>
        /// Each sub-trunk property runs GetInterfaceX on _bpTrunk with its key on every access and
        /// casts with as, giving null if the result is not an ISupportGetInterfaceX; all four are
        /// read only inside registration delegates, after Compose has set _bpTrunk.
        /// </summary>
        private ISupportGetInterfaceX DataSourceCLT
        {
            get
            { 
                return this._bpTrunk.GetInterfaceX( "DATASOURCE_TRUNK" ) as ISupportGetInterfaceX;
            }
        }
        private ISupportGetInterfaceX ResultEngine
        {
            get
            { 
                return this._bpTrunk.GetInterfaceX( "RESULT_ENGINE" ) as ISupportGetInterfaceX;
            }
        }
        private ISupportGetInterfaceX ResultTranslator
        {
            get
            { 
                return this._bpTrunk.GetInterfaceX( "RESULT_TRANSLATOR" ) as ISupportGetInterfaceX;
            }
        }
        private ISupportGetInterfaceX HardwareTrunk
        {
            get
            { 
                return this._bpTrunk.GetInterfaceX( "HARDWARE_TRUNK" ) as ISupportGetInterfaceX;
            }
        }
    }
}

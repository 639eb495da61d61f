using System;
using System.Windows.Media;
using EvsaLix.Composition;
using EvsaLix.Results.Translation;
using EvsaLix.UI;
using EvsaLix.UI.BeamDisplay;
using EvsaLix.UI.Charts;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Results;
using EvsaLix.UI.Shell;
using EvsaLix.UI.Shell.Composition;
using EvsaLix.UI.Views;
using Fenreria.Profiler.UI.Loaders;
using Fenreria.UI.Client.Configuration;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.Results;
using Fenreria.UI.Client.ViewModels;
using Fenreria.UI.Client.Views.DataSource;
using Fenreria.UI.Client.Views.PowerMeter;
using Fenreria.UI.Shell.Composition;
using Serilog;
using Serilog.Events;
using SimpleInjector;

namespace Fenreria.Profiler.UI
{
    /// <summary>
    /// Builds the profiler's host: application info, settings, arguments, log, the ribbon shell
    /// and the profiler's own composition.
    /// </summary>
    public static class ProfilerCompositionHostBuilder
    {
        /// <summary>
        /// The host's name: the application type the program is (UseApplicationInfo), and the
        /// folder of its settings and log.
        /// </summary>
        public const string HostName = "Profiler";

        /// <summary>
        /// The whole program: what <see cref="UseProfilerComposition"/> composes, with the log and
        /// the ribbon shell window.
        /// </summary>
        public static ICompositionHostBuilder BuildProfilerShell(this ICompositionHostBuilder hostBuilder)
        {
            if (hostBuilder == null)
            {
                throw new ArgumentNullException(nameof(hostBuilder));
            }

            var args = hostBuilder
                .UseApplicationInfo()
                .UseJsonAppSettings()
                .UseApplicationArguments<ApplicationArguments>();

            // Test automation runs skip the splash screen.
            if (args.TestAutomation)
            {
                ClearAutomationEventsHelper.UITestingEnabled = true;
            }
            else
            {
                hostBuilder.UseDevExpressSplash();
            }

            hostBuilder
                .Compose((graph, _) => graph.ConfigureSerilog((serilogConfiguration, sinkConfiguration, levelSwitch) =>
                {
                    sinkConfiguration.File(
                        path: WellKnownWindowsDirectories.ProgramData.CombineWithFilePath("Fenreria\\" + HostName + "\\Application-Log.txt"),
                        restrictedToMinimumLevel: LogEventLevel.Debug,
                        outputTemplate: "[{Timestamp:yyyyMMdd:HH:mm:ss.fff}][{Level}][{CompositionHost}][{ProcessId:D5}][{ThreadId:D4}][{SourceContext}] {Message}{NewLine}{Exception}",
                        fileSizeLimitBytes: 10L * 1024 * 1024,
                        levelSwitch: levelSwitch,
                        retainedFileCountLimit: 15);
                    serilogConfiguration.Enrich.WithProperty("CompositionHost", "Fenreria.Profiler.UI");
                }))
                .UseDevExpressRibbonShell();

            return hostBuilder
                .UseProfilerComposition()
                .UseWindowAttachment<WindowPlacementAttachment>();
        }

        /// <summary>
        /// The profiler's composition without its window: the profiler trunk and the services
        /// taken from it, the data-source tiles, the setup and data files, the client's controllers
        /// and view models (026's UseProfilerShellConfiguration), and what 026 leaves to the host:
        /// the state broadcaster and persister selector, the charts controller, the result filter,
        /// the beam display settings, the start-up loader, the caption attachment, the shutdown
        /// handlers and the ribbon's loaders (the data sources' tiles first).
        /// </summary>
        public static ICompositionHostBuilder UseProfilerComposition(this ICompositionHostBuilder hostBuilder)
        {
            if (hostBuilder == null)
            {
                throw new ArgumentNullException(nameof(hostBuilder));
            }

            return hostBuilder
                .UseCompositionSource<TrunkDependencyConfigurator<ProfilerCoreLogicTrunk>>()
                .UseCompositionSource<DataSourcePackage>()
                .Compose((graph, configuration) =>
                {
                    var persistence = new PersistencePackage<ProfilerSetupTracker>();
                    persistence.SetDataOperationHandler<ProfilerDataFileOperationHandler>();
                    persistence.SetPlaybackOperationHandler<ProfilerDataFileOperationHandler>();
                    persistence.SetSetupOperationHandler<ProfilerSetupFileOperationHandler>();
                    persistence.Configure(graph, configuration);
                    persistence.Compose(graph, configuration);
                })
                .UseProfilerShellConfiguration()
                .UseOnDemandRibbonBuilder<PowerMeterUIBuilder>()
                .UseWindowAttachment<DataSourceCaptionWindowAttachment>()
                .UseShutdownHandler<SetupSaveShutdownHandler>()
                .UseShutdownHandler<DataSourceStopShutdownHandler>()
                .Compose((graph, _) =>
                {
                    graph.RegisterSingleton<SetupOptions>();
                    graph.RegisterSingleton<IStateBroadcaster, StateBroadcaster>();
                    graph.RegisterSingleton<IPersisterSelector, PersisterSelector>();
                    graph.RegisterSingleton<IChartsController, ChartsController>();
                    graph.RegisterSingleton<IChartDataBuilder, ChartDataBuilder>();
                    graph.RegisterSingleton<IBeamDisplaySettings, BeamDisplaySettings>();
                    graph.RegisterSingleton<IResultFilter, ProfilerResultFilter>();
                    graph.RegisterSingleton<IStartupSetupLoader, ProfilerStartupSetupLoader>();
                    graph.RegisterSingleton<DataSourceTilesViewModel>();
                    graph.RegisterSingleton<BeamWidthBasesViewModel>();
                    graph.RegisterSingleton<PartitionsViewModel>();
                    graph.RegisterSingleton<ResultsViewModel>();
                    // The line profiles through the engine's cursor: X (its row) and Y (its column).
                    graph.RegisterInitializer<ProfilesViewModel>(vm =>
                    {
                        var cursor = graph.GetInstance<ICursorProvider>().GetCursor();
                        foreach (var (isRow, color) in new[] { (true, Colors.Red), (false, Colors.Blue) })
                        {
                            var adapter = new LineProfileDisplayAdapter(isRow, graph.GetInstance<ITranslationProvider>(), graph.GetInstance<IResultsProvider>(),
                                cursor, graph.GetInstance<IFrameCaptureController>());
                            vm.AddProfileSeries(new LineProfileSeries(adapter, graph.GetInstance<IResultsProvider>()) { Color = color });
                        }
                    });
                    graph.Collection.Append<IUILoaderElement, DataSourceTilesLoader>(Lifestyle.Singleton);
                    graph.Collection.Append<IUILoaderElement, ProfilerRibbonLoader>(Lifestyle.Singleton);
                    graph.Collection.Append<IUILoaderElement, ProfilerBackstageLoader>(Lifestyle.Singleton);
                    graph.Collection.Append<IUILoaderElement, ProfilerViewsLoader>(Lifestyle.Singleton);
                });
        }
    }
}

/*
 * Adds the profiler shell's registrations to a composition host builder through two chained
 * extension methods. UseProfilerShellConfiguration enables the on-demand ribbon builder for
 * DataSourceUIBuilder and applies UseDefaultProfilerClientConfiguration. It then registers the
 * data source load task factory, the task decorator and a background runner for setup loading.
 * UseDefaultProfilerClientConfiguration registers the controllers, view models and providers of
 * the profiler client, most as singletons and some with DataSourceLifestyle.Current. Each method
 * returns the builder so calls can be chained.
 */
using System;
using EvsaLix.Composition;
using EvsaLix.UI.Charts;
using EvsaLix.UI.Controllers;
using EvsaLix.UI.Results;
using EvsaLix.UI.Shell.Composition;
using EvsaLix.UI.Views;
using Microsoft.Extensions.Configuration;
using Fenreria.UI.Client;
using Fenreria.UI.Client.Configuration;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.Charts;
using Fenreria.UI.Client.PositionalStability;
using Fenreria.UI.Client.Results;
using Fenreria.UI.Client.ViewModels;
using Fenreria.UI.Client.Views.DataSource;
using Fenreria.UI.Client.Views.PowerMeter;
using Fenreria.UI.Shell.Decorators;
using SimpleInjector;

namespace Fenreria.UI.Shell.Composition
{
    public static class ProfilerShellCompositionHostBuilderExtensions
    {
        public static ICompositionHostBuilder UseProfilerShellConfiguration(this ICompositionHostBuilder hostBuilder)
        {
            // Only this method checks for null; UseDefaultProfilerClientConfiguration calls
            // Compose on its argument directly.
            if (hostBuilder == null)
            {
                throw new ArgumentNullException(nameof(hostBuilder));
            }

            return hostBuilder.UseOnDemandRibbonBuilder<DataSourceUIBuilder>()
                .UseDefaultProfilerClientConfiguration()
                .Compose((graph, configuration) =>
                {
                    // Every type in TypeFinder.DataSourceLoadTaskTypes is registered with its
                    // attribute under the default transient lifestyle, so GetTasks creates new
                    // tasks on each request.
                    DataSourceTaskFactory factory = new DataSourceTaskFactory(graph);
                    foreach (AttributeTypePair<DataSourceLoadTaskAttribute> pair in TypeFinder.DataSourceLoadTaskTypes)
                    {
                        factory.RegisterDataSourceTask(pair.Type, pair.Attribute);
                    }

                    graph.RegisterInstance<IDataSourceTaskFactory>(factory);
                    // Registers DataSourceLoadTaskWrapper as a decorator for IDataSourceLoadTask,
                    // so instances of that service resolved through the graph get logging and
                    // error reporting around Run.
                    graph.RegisterDecorator(typeof(IDataSourceLoadTask), typeof(DataSourceLoadTaskWrapper));
                    // DataSourceUIBuilder is also registered as a singleton under its own type in
                    // UseDefaultProfilerClientConfiguration; this line maps IOnDemandUIBuilder to
                    // it.
                    graph.RegisterSingleton<IOnDemandUIBuilder, DataSourceUIBuilder>();
                    graph.RegisterBackgroundRunner<SetupLoadingBackgroundRunner>();
                });
        }

        public static ICompositionHostBuilder UseDefaultProfilerClientConfiguration(this ICompositionHostBuilder hostBuilder)
        {
            return hostBuilder.Compose((graph, configuration) =>
                {
                    graph.RegisterSingleton<IDataSourceController, DataSourceController>();
                    graph.RegisterSingleton<IPowerMeterController, PowerMeterController>();
                    graph.RegisterSingleton<IFrameCaptureController, FrameCaptureController>();
                    graph.RegisterSingleton<IFrameProcessingController, FrameProcessingController>();
                    graph.RegisterSingleton<ILoggingController, LoggingController>();
                    graph.RegisterSingleton<IPartitionsController, PartitionsController>();
                    graph.RegisterSingleton<IStatisticsController, StatisticsController>();
                    graph.RegisterSingleton<IUltracalController, UltracalController>();
                    graph.RegisterSingleton<ILicensingController, LicensingController>();
                    // Wraps the registered IChartsController in
                    // PartitionChartsControllerDecorator, and the decorator itself is a singleton.
                    graph.RegisterDecorator<IChartsController, PartitionChartsControllerDecorator>(Lifestyle.Singleton);
                    // These four controllers and the two view models after them use
                    // DataSourceLifestyle.Current instead of the singleton lifestyle, so that
                    // lifestyle decides how long their instances live.
                    graph.Register<IGammaController, GammaController>(DataSourceLifestyle.Current);
                    graph.Register<IEGBController, EGBController>(DataSourceLifestyle.Current);
                    graph.Register<ITriggerController, TriggerController>(DataSourceLifestyle.Current);
                    graph.Register<IFrameFormatController, FrameFormatController>(DataSourceLifestyle.Current);
                    graph.Register<EGBViewModel>(DataSourceLifestyle.Current);
                    graph.Register<GammaViewModel>(DataSourceLifestyle.Current);
                    graph.RegisterSingleton<DataSourceUIBuilder>();
                    graph.RegisterSingleton<PowerMeterUIBuilder>();
                    graph.RegisterSingleton<FrameExportOptionsViewModel>();
                    graph.RegisterSingleton<FrameBufferViewModel>();
                    graph.RegisterSingleton<LoggingViewModel>();
                    graph.RegisterSingleton<StatisticsViewModel>();
                    graph.RegisterSingleton<ProcessingViewModel>();
                    graph.RegisterSingleton<UltracalViewModel>();
                    graph.RegisterSingleton<ConsoleServiceDiagnosticsViewModel>();
                    graph.RegisterSingleton<FrameDataViewModel>();
                    // TriggerViewModel goes through RegisterDataSource rather than
                    // RegisterSingleton, unlike the view models around it.
                    graph.RegisterDataSource<TriggerViewModel>();
                    graph.RegisterSingleton<IPositionalStabilityAdapter, PositionalStabilityAdapter>();
                    graph.RegisterSingleton<IPositionalStabilityDataFileBuilder, PositionalStabilityDataFileBuilder>();
                    graph.RegisterSingleton<IApertureProvider, ApertureProvider>();
                    graph.RegisterSingleton<ICursorProvider, CursorProvider>();
                    graph.RegisterSingleton<IResultProcessorProvider, ResultProcessorProvider>();
                    graph.RegisterSingleton<IBasisConfigurerFactory, BasisConfigurerFactory>();
                    graph.RegisterSingleton<IBeamWidthBasisNotifier, BeamWidthBasisNotifier>();
                    graph.RegisterSingleton<DataSourceCaptionWindowAttachment>();
                    graph.RegisterSingleton<DataSourceStopShutdownHandler>();
                    graph.RegisterSingleton<LicensingViewModel>();
                    graph.RegisterSingleton<ProfilerChartsViewModel>();
                    graph.RegisterSingleton<ProfilesViewModel>();

                    // The single ResultsProvider registration r is reused for the three interfaces
                    // inside the callback, so they resolve through the same singleton registration
                    // instead of each getting its own ResultsProvider.
                    graph.AddRegistration<ResultsProvider>(Lifestyle.Singleton, r =>
                    {
                        graph.AddRegistration<IResultsProvider>(r);
                        graph.AddRegistration<IResultDisplayProvider>(r);
                        graph.AddRegistration<IResultDisplayInfoProvider2>(r);
                    });
                    // Only IResultsProvider is decorated; IResultDisplayProvider and
                    // IResultDisplayInfoProvider2 are not named here, so they resolve to
                    // ResultsProvider without FilteringResultsProvider.
                    graph.RegisterDecorator<IResultsProvider, FilteringResultsProvider>(Lifestyle.Singleton);
                });
        }
    }

}

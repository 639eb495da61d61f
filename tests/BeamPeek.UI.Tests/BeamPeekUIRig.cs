using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using BeamPeek.Interfaces.BeamPeek;
using BeamPeek.Interfaces.DataSource;
using BeamPeek.UI.Composition;
using BeamPeek.UI.ViewModels;
using BeamPeekHardware.Tests;
using EvsaLix.Composition;
using EvsaLix.Configuration;
using EvsaLix.UI;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Shell.Composition;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using Fenreria.TreePattern.Interfaces;
using SimpleInjector;
using Xunit;

namespace BeamPeek.UI.Tests
{
    /// <summary>
    /// BeamPeek's composition as the program builds it (BeamPeekCompositionSource: the BeamPeek
    /// trunk connected to the instrument simulator with the software camera, and what
    /// BuildBeamPeekShell adds but for the shell window), with the services the host and shell
    /// would add: the settings in a temporary file, the arguments, the log, the run steps from the
    /// graph, and a scripted user. No window.
    /// </summary>
    internal sealed class BeamPeekUIRig : IDisposable
    {
        private readonly CompositionHost _host;

        public BeamPeekUIRig(params string[] arguments)
        {
            TestRegistry.EnsurePrepared();
            Fenreria.UI.Client.Profiling.Tests.MonoTexts.Use();
            // The templates are named by pack URIs; WindowsBase registers the scheme, as WPF does
            // at start.
            _ = System.IO.Packaging.PackUriHelper.UriSchemePack;
            Folder = Path.Combine(Path.GetTempPath(), "beampeek-ui-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);

            var builder = new CompositionHostBuilder("BeamPeek", arguments);
            builder.UseApplicationInfo();
            builder.UseApplicationArguments<ApplicationArguments>();
            builder.Compose((graph, _) =>
            {
                graph.ConfigureSerilog((serilog, sinks, levelSwitch) => { });
                graph.RegisterSingleton<IAppSettings>(() => new JsonAppSettings(Path.Combine(Folder, "AppSettings.json")));
                graph.RegisterInstance<IUserInputProvider>(User);
                graph.RegisterInstance<IDialogHost>(User);
                graph.RegisterInstance<IStepFactory>(new GraphStepFactory(graph));
                graph.RegisterInitializer<ViewModelBase>(vm => vm.UserInputProvider = vm.UserInputProvider ?? User);
            });
            builder.Compose((graph, configuration) =>
            {
                var source = new BeamPeekCompositionSource();
                try
                {
                    source.Compose(graph, configuration);
                }
                catch (TypeLoadException)
                {
                    // Mono stops at the 2D beam display's view model (WPF points and colours it
                    // cannot load): what Compose registers after it follows as it registers it.
                    graph.RegisterSingleton<BeamDisplay3DViewModel>();
                    graph.RegisterSingleton<TempStatusesViewModel>();
                    graph.RegisterSingleton<CausticDisplayViewModel>();
                    graph.RegisterSingleton<RunRibbonPanelViewModel>();
                    graph.RegisterSingleton<RunViewModel>();
                    graph.RegisterSingleton<ZLocationStepViewModel>();
                    graph.RegisterSingleton<FrameQualityStepViewModel>();
                    graph.RegisterSingleton<CausticSimulatorViewModel>();
                    graph.RegisterSingleton<BPReportViewModel>();
                    graph.RegisterSingleton<BeamPeekDataPersistenceViewModel>();
                    graph.RegisterBackgroundRunner<BeamPeekShellFinalizer>();
                    graph.RegisterBackgroundRunner<BeamPeekDataLoadingBackgroundRunner>();
                    typeof(BeamPeekCompositionSource).GetMethod("RegisterPersistence", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(source, new object[] { graph });
                    // The display exporter's WPF brushes stop Mono as it builds it, not as it is
                    // registered.
                    graph.RegisterSingleton<IDisplayExporter>(() => new DisplayExporter(graph.GetInstance<CausticDisplayViewModel>(), graph.GetInstance<BeamDisplay3DViewModel>()));
                }

                // What BuildBeamPeekShell adds besides the shell window: the persister selector's
                // decorator and the shell finalizer.
                graph.RegisterDecorator<IPersisterSelector, BeamPeekPersisterSelector>(Lifestyle.Singleton);
                graph.RegisterBackgroundRunner<BeamPeekShellFinalizer>();
            });
            builder.UseShutdownHandler<BeamPeekShutDownHandler>();
            builder.UseWindowAttachment<BeamPeekCaptionWindowAttachment>();
            _host = builder.Build();
        }

        public string Folder { get; }

        public ScriptedUser User { get; } = new ScriptedUser();

        public CompositionGraph Graph => _host.Graph;

        public T Get<T>() where T : class => _host.Graph.GetInstance<T>();

        public ICoreLogicTrunk Trunk => Get<ICoreLogicTrunk>();

        public T FromTrunk<T>(string trunk, string key) => ((ISupportGetInterfaceX)Trunk).GetInterface<ISupportGetInterfaceX>(trunk).GetInterface<T>(key);

        public string File(string name) => Path.Combine(Folder, name);

        public static void WaitFor(Func<bool> condition, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(15), "timed out waiting for " + what);
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            // A run left open by a failed test would go on capturing from the shared camera.
            if (Get<BeamPeek.Interfaces.ResultEngine.IBeamPeekRunManager>().Status == BeamPeek.Interfaces.ResultEngine.RunStatus.Busy)
                Get<BeamPeek.Interfaces.ResultEngine.IBeamPeekRunManager>().AbortRun();
            FromTrunk<IBeamPeekConnector>("DATASOURCE_TRUNK", BeamPeekDataSourceInterfaces.CONNECTOR.ToString()).Disconnect();
            ((IDisposable)Trunk.GetInterfaceX("DATASOURCE_TRUNK")).Dispose();
            _host.Dispose();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// The run steps as the shell's step factory gives them: the graph's singletons, so the
        /// run workspace and the caustic display share one z step.
        /// </summary>
        private sealed class GraphStepFactory : IStepFactory
        {
            private readonly CompositionGraph _graph;

            public GraphStepFactory(CompositionGraph graph)
            {
                _graph = graph;
            }

            public T BuildStep<T>() where T : StepViewModel => (T)_graph.GetInstance(typeof(T));
        }
    }
}

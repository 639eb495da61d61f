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
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace BeamPeek.UI.Tests
{
    /// <summary>
    /// BeamPeek's composition as the program builds it (BeamPeekCompositionSource: the BeamPeek
    /// trunk connected to the instrument simulator with the software camera), with the services
    /// the host and shell would add: the settings in a temporary file, the arguments, the run steps
    /// from the graph, and a scripted user. No window.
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
                    // cannot load): the view models and persistence registered after it follow as
                    // RegisterViewModels and RegisterPersistence register them.
                    graph.RegisterSingleton<TempStatusesViewModel>();
                    graph.RegisterSingleton<RunRibbonPanelViewModel>();
                    graph.RegisterSingleton<ZLocationStepViewModel>();
                    graph.RegisterSingleton<FrameQualityStepViewModel>();
                    graph.RegisterSingleton<CausticSimulatorViewModel>();
                    graph.RegisterSingleton<BeamPeekDataPersistenceViewModel>();
                    typeof(BeamPeekCompositionSource).GetMethod("RegisterPersistence", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(source, new object[] { graph });
                }

                // The host builder's shutdown handler.
                graph.RegisterSingleton<BeamPeekShutDownHandler>();
            });
            _host = builder.Build();
        }

        public string Folder { get; }

        public ScriptedUser User { get; } = new ScriptedUser();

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

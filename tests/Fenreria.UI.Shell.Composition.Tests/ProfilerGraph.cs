using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.UI.Configuration.Tests;
using EvsaLix;
using EvsaLix.Composition;
using EvsaLix.UI;
using EvsaLix.UI.UserInput;
using EvsaLix.UI.ViewModels;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataSource;
using Fenreria.Profiler.UI;
using Fenreria.UI.Client.Controllers;
using Fenreria.UI.Client.Profiling.Tests;
using Xunit;

namespace Fenreria.UI.Shell.Composition.Tests
{
    /// <summary>
    /// The profiler program's own composition (ProfilerCompositionHostBuilder.UseProfilerComposition,
    /// as Main joins it) with the host's application info, settings, arguments and log, and in
    /// place of the shell window a user input that answers file prompts with <see cref="NextFile"/>.
    /// One graph for all tests: the data-source lifestyle is one per process.
    /// </summary>
    internal static class ProfilerGraph
    {
        private static readonly Lazy<CompositionHost> Host = new Lazy<CompositionHost>(() => Build(), LazyThreadSafetyMode.ExecutionAndPublication);

        public static CompositionGraph Graph => Host.Value.Graph;

        public static TestUserInput UserInput => Graph.GetInstance<TestUserInput>();

        public static T Get<T>() where T : class => Graph.GetInstance<T>();

        /// <summary>
        /// Lists the cameras and connects the software camera, unless it is connected.
        /// </summary>
        public static IDSInfo ConnectBeamMaker()
        {
            var controller = Get<IDataSourceController>();
            if (controller.CurrentDataSource.IsBeamMaker())
            {
                return controller.CurrentDataSource;
            }

            controller.RefreshDataSources();
            var beamMaker = controller.AvailableDataSources.Single(ds => ds.IsBeamMaker());
            controller.ConnectToDataSource(beamMaker);
            return beamMaker;
        }

        /// <summary>
        /// Waits up to 10 s for the condition (the view models write after a debounce, on the
        /// task pool).
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what)
        {
            var end = DateTime.UtcNow.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, what);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The program's composition started with the arguments given (none for <see cref="Graph"/>).
        /// </summary>
        public static CompositionHost Build(params string[] arguments)
        {
            MonoTexts.Use();
            var builder = new CompositionHostBuilder(ProfilerCompositionHostBuilder.HostName, arguments);
            builder.UseApplicationInfo()
                   .UseJsonAppSettings()
                   .UseApplicationArguments<ApplicationArguments>();
            builder.Compose((graph, _) =>
            {
                graph.ConfigureSerilog((configuration, sinks, levelSwitch) => { });
                graph.RegisterSingleton<TestUserInput>();
                graph.RegisterSingleton<IUserInputProvider>(() => graph.GetInstance<TestUserInput>());
                graph.RegisterSingleton<IDialogHost>(() => graph.GetInstance<TestUserInput>());
                graph.RegisterInitializer<ViewModelBase>(vm => vm.UserInputProvider = vm.UserInputProvider ?? graph.GetInstance<IUserInputProvider>());
            });
            builder.UseProfilerComposition();
            var host = builder.Build();
            // The cameras' saved settings (a leftover gain, say) go to a folder of this run's own,
            // not the user's.
            var persister = (Fenreria.Setup.Persister)host.Graph.GetInstance<Fenreria.Interfaces.Setup.IPersistSettings>();
            persister.DataSourceFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            return host;
        }
    }

    /// <summary>
    /// Stands where the shell's user input is: file prompts choose <see cref="NextFile"/>,
    /// progress is silent, messages are not shown.
    /// </summary>
    internal sealed class TestUserInput : IUserInputProvider, IDialogHost
    {
        public string NextFile { get; set; }

        public IDialogHost MainDialogHost => this;

        public IMessageBox MessageBox => null;

        public ISnackbar Snackbar => null;

        public IAlertBar AlertBar => null;

        public ILightboxLauncher LightboxLauncher => null;

        public IProgressUpdater NewProgressUpdater() => new SilentProgress();

        public Task PromptToSaveFileAsync(Action<string> fileSelected, IFileBrowserConfigurer configurer, IOverwriteConfigurer overwriteConfigurer, IFileBrowserSettings settings)
        {
            if (NextFile != null)
            {
                fileSelected(NextFile);
            }

            return Task.CompletedTask;
        }

        public Task PromptToOpenFileAsync(Action<string> fileSelected, IFileBrowserConfigurer configurer, IFileBrowserSettings settings)
        {
            return PromptToSaveFileAsync(fileSelected, configurer, null, settings);
        }

        public Task ShowIndeterminateProgressAsync(string message, Func<Task> work) => work();

        public Task ShowFriendlyIOErrorMessage(string message, IOException exception) => Task.CompletedTask;
    }
}

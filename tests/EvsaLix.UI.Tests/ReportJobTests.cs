/*
 * Builds a host graph with replacements for the settings, the report generator, the user and the
 * process executor, then drives the report view model straight to its file-chosen step. The
 * decorator records what would be started instead of starting it. The test polls that record, with
 * a ten-second limit, since the reflected call hands back nothing the test can await. Both cases
 * expect the written file and one shell-executed, windowed start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using BeamPeek.UI.Tests;
using EvsaLix.Composition;
using EvsaLix.Configuration;
using EvsaLix.Extensions;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Report;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.UserInput;
using Fenreria.UI.Client.Profiling.Tests;
using SimpleInjector;
using Xunit;

namespace EvsaLix.UI.Tests
{
    /// <summary>
    /// The report job in a host's graph (the scripted user in place of the window's dialogs): the report is written where the user chose and opened through the
    /// graph's process executor as a document, a partial one too when the user continues.
    /// </summary>
    public class ReportJobTests
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReportIsWrittenAndOpenedAsADocument(bool partial)
        {
            MonoTexts.Use();
            // A unique temporary folder keeps runs from sharing settings or report files.
            var folder = Path.Combine(Path.GetTempPath(), "report-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var user = new ScriptedUser { FileToChoose = Path.Combine(folder, "report.pdf") };
            // Continue is queued as the scripted answer, which the partial case needs in order to
            // go on to opening the document.
            user.Answer(string.Empty, SPResource.Continue);
            var opened = new List<ProcessStartOptions>();

            var builder = new CompositionHostBuilder("ReportTest", new string[0]);
            builder.Compose((graph, _) =>
            {
                graph.RegisterSingleton<IAppSettings>(() => new JsonAppSettings(Path.Combine(folder, "AppSettings.json")));
                graph.RegisterSingleton<IStateBroadcaster, StateBroadcaster>();
                graph.RegisterSingleton<IPersisterSelector, PersisterSelector>();
                graph.RegisterInstance<IReportGenerator>(new WritingGenerator(partial));
                graph.RegisterSingleton<ReportViewModel>();
                // The executor the host registers, watched: the process is not started here.
                graph.RegisterInstance(opened);
                // Wraps the host's own IProcessExecutor registration; OpenedDocuments checks that
                // the inner executor is a ProcessExecutor and records options into the list
                // registered just above.
                graph.RegisterDecorator<IProcessExecutor, OpenedDocuments>(Lifestyle.Singleton);
                graph.RegisterInstance<IUserInputProvider>(user);
                // Every ViewModelBase the graph creates gets the scripted user as its input
                // provider.
                graph.RegisterInitializer<ViewModelBase>(vm => vm.UserInputProvider = user);
            });

            using (var host = builder.Build())
            {
                // The save prompt's configurers are WPF file dialogs, which Mono cannot load: the
                // path is handed over as the prompt hands back the user's choice.
                var reportViewModel = host.Graph.GetInstance<ReportViewModel>();
                // OnFileSelected is private, so reflection invokes it with the chosen path.
                typeof(ReportViewModel).GetMethod("OnFileSelected", BindingFlags.NonPublic | BindingFlags.Instance)
                                       .Invoke(reportViewModel, new object[] { user.FileToChoose });

                var end = DateTime.UtcNow.AddSeconds(10);
                // Polls every 20 ms for up to 10 s; if nothing has been opened by then,
                // Assert.Single below fails.
                while (opened.Count == 0 && DateTime.UtcNow < end)
                {
                    Thread.Sleep(20);
                }

                Assert.True(File.Exists(user.FileToChoose));
                var options = Assert.Single(opened);
                Assert.True(options.UseShellExecute);
                Assert.True(options.ShowWindow);
            }
        }

        private sealed class WritingGenerator : IReportGenerator
        {
            private readonly bool _partial;

            public WritingGenerator(bool partial)
            {
                _partial = partial;
            }

            public IObservable<bool> CanCreateReport => Observable.Return(true);

            public Task CreateReport(string fileName)
            {
                // The file is written before the partial exception is thrown, so it exists in both
                // cases.
                File.WriteAllText(fileName, "%PDF-1.4");
                if (_partial)
                {
                    throw new PartialReportException("An image could not be exported.");
                }

                return Task.CompletedTask;
            }
        }

        private sealed class OpenedDocuments : IProcessExecutor
        {
            private readonly IProcessExecutor _executor;
            private readonly List<ProcessStartOptions> _opened;

            public OpenedDocuments(IProcessExecutor executor, List<ProcessStartOptions> opened)
            {
                _executor = executor;
                _opened = opened;
            }

            public void Start(ExecutableProcess process, Action<ProcessStartOptions> configure = null)
            {
                Assert.IsType<ProcessExecutor>(_executor);
                // Runs the caller's configure on fresh options and records them; no process is
                // started.
                var options = new ProcessStartOptions();
                configure?.Invoke(options);
                _opened.Add(options);
            }
        }
    }
}

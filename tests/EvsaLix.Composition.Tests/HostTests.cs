/*
 * Tests of the composition host: building it from composition sources, running background runners
 * around a shell, asking shutdown handlers, parsing command-line arguments and keeping app
 * settings on disk. Each test builds a host from a `CompositionHostBuilder` or through
 * `ProcessHost.RunHostAsync`, registers the nested doubles below into its graph, and checks the
 * result through a shared `Journal`. The runners and handlers write named entries into that
 * journal, so a single string array shows both which calls happened and their order.
 * `ClosingShell` drives the whole run: it starts the runners, asks for shutdown and supplies the
 * exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.Configuration;
using EvsaLix.UI;
using Xunit;

namespace EvsaLix.Composition.Tests
{
    public class HostTests
    {
        [Fact]
        public void A_host_built_from_two_sources_resolves_what_each_registered()
        {
            var builder = new CompositionHostBuilder("Test", new string[0])
                .UseCompositionSource<ClockSource>()
                .UseCompositionSource<GreeterSource>();

            using (var host = builder.Build())
            {
                // A second `Build` call must hand back the host already built rather than compose
                // a new one.
                Assert.Same(host, builder.Build());
                Assert.IsType<FixedClock>(host.Graph.GetInstance<IClock>());
                // `Greeter` comes from one source and its `IClock` from the other, so "Hello at
                // 12" shows that registrations from both sources end up in the same graph.
                Assert.Equal("Hello at 12", host.Graph.GetInstance<Greeter>().Greet());
            }
        }

        [Fact]
        public async Task Runners_start_in_sequence_order_once_the_shell_is_up_and_stop_at_shutdown()
        {
            var journal = new Journal();
            var progress = new ProgressRecorder();

            // The exit code is whatever the registered `IShellRunner` returns; here `ClosingShell`
            // returns 7.
            var exitCode = await ProcessHost.RunHostAsync(new string[0], "Test", hostBuilder =>
            {
                hostBuilder.Compose((graph, _) =>
                    {
                        graph.RegisterInstance(journal);
                        graph.RegisterInstance(progress);
                        // The registered shell is what the host runs, and it decides when the
                        // runners start and when shutdown is requested.
                        graph.RegisterSingleton<IShellRunner, ClosingShell>();
                        // Runners are registered in the reverse of their sequence, so the journal
                        // order can only come from sorting by `Sequence`, not from registration
                        // order.
                        graph.RegisterBackgroundRunner<LastRunner>();
                        graph.RegisterBackgroundRunner<SecondRunner>();
                        graph.RegisterBackgroundRunner<FirstRunner>();
                        // `FirstRunner` is registered twice, but the expected journal has a single
                        // "start First" and a single "stop First", so the duplicate must not give
                        // a second run.
                        graph.RegisterBackgroundRunner<FirstRunner>();
                    })
                    .Build();
            });

            Assert.Equal(7, exitCode);
            // Starts follow ascending sequence (`Shell + 1`, `Shell + 2`, `Last`), stops run in
            // the reverse order, and all of them fall between "shell up" and "shell closed".
            Assert.Equal(
                new[] { "shell up", "start First", "start Second", "start Last", "stop Last", "stop Second", "stop First", "shell closed" },
                journal.Entries);
            // Once every runner has started, the progress handler passed to
            // `StartBackgroundRunnersAsync` must have been told 100 percent.
            Assert.Equal(100, progress.Last.Percentage);
        }

        [Fact]
        public async Task A_shutdown_handler_that_cancels_keeps_the_program_open()
        {
            var journal = new Journal();
            var builder = new CompositionHostBuilder("Test", new string[0])
                .Compose((graph, _) => graph.RegisterInstance(journal))
                .UseShutdownHandler<AgreeingHandler>()
                .UseShutdownHandler<CancellingHandler>()
                .UseShutdownHandler<AgreeingHandler2>();

            using (var host = builder.Build())
            {
                // `false` means the shutdown was cancelled and the program stays open.
                Assert.False(await host.RequestShutdownAsync(ShutdownCause.WindowClosed));
            }

            // Handlers are asked in registration order, and asking stops at the first one that
            // cancels, so "Agreeing 2" is never asked. No "told" entries appear, so no handler is
            // told of a shutdown that was cancelled.
            Assert.Equal(new[] { "asked Agreeing", "asked Cancelling" }, journal.Entries);
        }

        [Fact]
        public void Command_line_arguments_are_parsed_and_registered()
        {
            // One flag with a single dash, one bare path, one flag with a double dash and one
            // unknown switch. The unknown switch must be ignored rather than cause a failure.
            var builder = new CompositionHostBuilder("Test", new[] { "-SkipConnect", "/data/run.bpd", "--testautomation", "-Unknown" });

            var arguments = builder.UseApplicationArguments<ApplicationArguments>();

            Assert.Equal("/data/run.bpd", arguments.File);
            Assert.True(arguments.SkipConnect);
            Assert.True(arguments.IsAutomated);
            using (var host = builder.Build())
            {
                // Arguments parsed before `Build` are registered as that same instance, not as a
                // fresh parse.
                Assert.Same(arguments, host.Graph.GetInstance<ApplicationArguments>());
            }
        }

        [Fact]
        public void App_settings_persisted_are_read_back_after_a_restart()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // Neither `folder` nor its "Test" subfolder exists before the test, so `Persist` has
            // to create them for the read-back below to succeed.
            var file = Path.Combine(folder, "Test", "AppSettings.json");
            var path = SettingPath.Create("FrameExportOptions");
            try
            {
                var settings = new JsonAppSettings(file);
                // An enum value is stored and, after the restart, read back as the same enum
                // member.
                settings.SetValue(path, "SaveFormat", DayOfWeek.Friday);
                settings.SetValue(SettingPath.Create("PreRunChecklist"), "DontShowChecklistAgain", true);
                Assert.True(settings.HasChanges);
                settings.Persist();
                // `Persist` clears `HasChanges`.
                Assert.False(settings.HasChanges);

                var restarted = new JsonAppSettings(file);
                Assert.True(restarted.TryGetValue(path, "SaveFormat", out DayOfWeek format));
                Assert.Equal(DayOfWeek.Friday, format);
                Assert.True(restarted.TryGetValue(SettingPath.Create("PreRunChecklist"), "DontShowChecklistAgain", out bool dontShow));
                Assert.True(dontShow);
                // A key that was never set gives `false`, not a default value.
                Assert.False(restarted.TryGetValue(path, "Missing", out int _));
                // Loading from the file alone does not count as a change.
                Assert.False(restarted.HasChanges);
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }

        public interface IClock
        {
            int Hour { get; }
        }

        public sealed class FixedClock : IClock
        {
            public int Hour => 12;
        }

        public sealed class Greeter
        {
            private readonly IClock _clock;

            public Greeter(IClock clock) => _clock = clock;

            public string Greet() => $"Hello at {_clock.Hour}";
        }

        public sealed class ClockSource : ICompositionSource
        {
            /// <summary>
            /// Left empty: these sources only add registrations, which happens in `Compose`.
            /// </summary>
            public void Configure(CompositionGraph compositionGraph, Microsoft.Extensions.Configuration.IConfiguration configuration)
            {
            }

            public void Compose(CompositionGraph compositionGraph, Microsoft.Extensions.Configuration.IConfiguration configuration)
            {
                compositionGraph.RegisterSingleton<IClock, FixedClock>();
            }
        }

        public sealed class GreeterSource : ICompositionSource
        {
            public void Configure(CompositionGraph compositionGraph, Microsoft.Extensions.Configuration.IConfiguration configuration)
            {
            }

            public void Compose(CompositionGraph compositionGraph, Microsoft.Extensions.Configuration.IConfiguration configuration)
            {
                compositionGraph.RegisterSingleton<Greeter>();
            }
        }

        public sealed class Journal
        {
            /// <summary>
            /// Locked in both members because runners may add entries from another thread after
            /// their `Task.Yield`; `Entries` returns a copy, so asserts read a stable snapshot.
            /// </summary>
            private readonly List<string> _entries = new List<string>();

            public string[] Entries
            {
                get { lock (_entries) return _entries.ToArray(); }
            }

            public void Add(string entry)
            {
                lock (_entries) _entries.Add(entry);
            }
        }

        public sealed class ProgressRecorder : IProgressChangeHandler
        {
            public Progress Last { get; private set; }

            public void HandleProgressChange(Progress progress) => Last = progress;
        }

        public sealed class ClosingShell : IShellRunner
        {
            private readonly Journal _journal;
            private readonly ProgressRecorder _progress;

            public ClosingShell(Journal journal, ProgressRecorder progress)
            {
                _journal = journal;
                _progress = progress;
            }

            public async Task<int> RunAsync(CompositionHost host)
            {
                _journal.Add("shell up");
                // Runners start only after "shell up" is written, which puts that entry first in
                // the expected journal.
                await host.StartBackgroundRunnersAsync(_progress, CancellationToken.None);
                // No shutdown handlers are registered in this test, so the request has to succeed,
                // and it stops the runners before "shell closed" is written.
                Assert.True(await host.RequestShutdownAsync(ShutdownCause.WindowClosed));
                _journal.Add("shell closed");
                return 7;
            }
        }

        public abstract class RecordingRunner : IBackgroundRunner
        {
            private readonly Journal _journal;
            private readonly string _name;

            protected RecordingRunner(Journal journal, string name, Sequence sequence)
            {
                _journal = journal;
                _name = name;
                Sequence = sequence;
            }

            public Sequence Sequence { get; }

            public async Task StartAsync(IProgressChangeHandler progressChangeHandler, CancellationToken cancellationToken)
            {
                // The yield makes each start finish asynchronously. The expected journal order
                // therefore holds only if the host awaits one runner's start before starting the
                // next.
                await Task.Yield();
                _journal.Add("start " + _name);
            }

            public Task StopAsync(CancellationToken cancellationToken)
            {
                _journal.Add("stop " + _name);
                return Task.CompletedTask;
            }
        }

        public sealed class FirstRunner : RecordingRunner
        {
            public FirstRunner(Journal journal) : base(journal, "First", BackgroundRunnerSequences.Shell + 1) { }
        }

        public sealed class SecondRunner : RecordingRunner
        {
            public SecondRunner(Journal journal) : base(journal, "Second", BackgroundRunnerSequences.Shell + 2) { }
        }

        public sealed class LastRunner : RecordingRunner
        {
            public LastRunner(Journal journal) : base(journal, "Last", BackgroundRunnerSequences.Last) { }
        }

        public abstract class RecordingHandler : IShutdownHandler
        {
            private readonly Journal _journal;
            private readonly string _name;
            private readonly bool _cancel;

            protected RecordingHandler(Journal journal, string name, bool cancel)
            {
                _journal = journal;
                _name = name;
                _cancel = cancel;
            }

            /// <summary>
            /// Records that it was asked, then answers with the fixed `_cancel`; `true` cancels the
            /// shutdown.
            /// </summary>
            public Task<bool> ShouldCancelShutdown(ShutdownNotification request)
            {
                _journal.Add("asked " + _name);
                return Task.FromResult(_cancel);
            }

            public Task HandleShutdown(ShutdownNotification notification)
            {
                _journal.Add("told " + _name);
                return Task.CompletedTask;
            }
        }

        public sealed class AgreeingHandler : RecordingHandler
        {
            public AgreeingHandler(Journal journal) : base(journal, "Agreeing", false) { }
        }

        public sealed class CancellingHandler : RecordingHandler
        {
            public CancellingHandler(Journal journal) : base(journal, "Cancelling", true) { }
        }

        public sealed class AgreeingHandler2 : RecordingHandler
        {
            public AgreeingHandler2(Journal journal) : base(journal, "Agreeing 2", false) { }
        }
    }
}

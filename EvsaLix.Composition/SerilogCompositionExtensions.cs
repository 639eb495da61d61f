using System;
using EvsaLix.Diagnostics;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using SimpleInjector;

namespace EvsaLix.Composition
{
    public static class SerilogCompositionExtensions
    {
        /// <summary>
        /// Creates the program's Serilog logger: <paramref name="configure"/> adds its sinks (to
        /// the sink configuration) and enrichers, and may tie sinks to the level switch (which
        /// starts at Debug). Every event carries ProcessId and ThreadId, and the class that logs
        /// as SourceContext. Registers the logger, the level switch and <see cref="IAppLogger"/>
        /// (one per consuming class); the logger is flushed when the graph is disposed.
        /// </summary>
        public static void ConfigureSerilog(this CompositionGraph graph, Action<LoggerConfiguration, LoggerSinkConfiguration, LoggingLevelSwitch> configure)
        {
            if (graph == null) throw new ArgumentNullException(nameof(graph));
            if (configure == null) throw new ArgumentNullException(nameof(configure));

            var levelSwitch = new LoggingLevelSwitch(LogEventLevel.Debug);
            var configuration = new LoggerConfiguration()
                .MinimumLevel.Verbose()
                .Enrich.FromLogContext()
                .Enrich.WithProcessId()
                .Enrich.WithThreadId();
            configure(configuration, configuration.WriteTo, levelSwitch);
            var logger = configuration.CreateLogger();
            graph.ContainerScope.RegisterForDisposal(logger);

            graph.RegisterInstance(levelSwitch);
            graph.RegisterInstance<ILogger>(logger);
            graph.RegisterConditional(
                typeof(IAppLogger),
                c => typeof(SerilogAppLogger<>).MakeGenericType(c.Consumer?.ImplementationType ?? typeof(CompositionGraph)),
                Lifestyle.Singleton,
                c => true);
        }
    }
}

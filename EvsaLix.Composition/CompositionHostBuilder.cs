/*
 * Collects composition sources and inline compose steps in the order they are added, and turns
 * them into one graph on the first Build. Properties carry the host name and the arguments to the
 * builder's extension methods. Build runs in set phases: it registers the process executor, marks
 * every real source type as composed, configures every source, composes every source, and finally
 * caches the host.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Extensions;
using Microsoft.Extensions.Configuration;

namespace EvsaLix.Composition
{
    /// <summary>
    /// Builds a program's host from its composition sources and compose steps.
    /// </summary>
    public sealed class CompositionHostBuilder : ICompositionHostBuilder
    {
        /// <summary>
        /// The extension methods read these two keys back, casting the host name to string and the
        /// arguments to string[].
        /// </summary>
        internal const string HostNameKey = "HostName";
        internal const string ArgumentsKey = "Arguments";

        private readonly List<ICompositionSource> _sources = new List<ICompositionSource>();
        private CompositionHost _host;

        public CompositionHostBuilder(string hostName, string[] arguments)
        {
            Properties[HostNameKey] = hostName ?? throw new ArgumentNullException(nameof(hostName));
            // A null argument list becomes an empty array, so later Parse calls always receive an
            // array.
            Properties[ArgumentsKey] = arguments ?? new string[0];
        }

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public ICompositionHostBuilder Compose(Action<CompositionGraph, IConfiguration> compose)
        {
            if (compose == null) throw new ArgumentNullException(nameof(compose));
            // The step's Configure does nothing, so an inline step only acts during the compose
            // phase, at its place among the sources.
            _sources.Add(new ComposeStep(compose));
            return this;
        }

        public ICompositionHostBuilder UseCompositionSource<T>() where T : ICompositionSource, new()
        {
            _sources.Add(new T());
            return this;
        }

        public CompositionHost Build()
        {
            // A second call returns the cached host; sources added after the first Build are never
            // run.
            if (_host != null) return _host;

            var graph = new CompositionGraph();
            // Every program's host starts processes, e.g. to open a written report as a document.
            graph.RegisterSingleton<IProcessExecutor, ProcessExecutor>();
            var configuration = new ConfigurationBuilder().Build();
            foreach (var source in _sources)
            {
                // Marking source types here makes LoadShellAssemblies skip a source type that is
                // already added. ComposeStep is private, so shell loading can never find it.
                if (!(source is ComposeStep))
                {
                    graph.AddComposedSourceType(source.GetType());
                }
            }

            // Every Configure call finishes before any Compose call.
            foreach (var source in _sources)
            {
                source.Configure(graph, configuration);
            }

            foreach (var source in _sources)
            {
                source.Compose(graph, configuration);
            }

            _host = new CompositionHost(graph);
            return _host;
        }

        private sealed class ComposeStep : ICompositionSource
        {
            private readonly Action<CompositionGraph, IConfiguration> _compose;

            public ComposeStep(Action<CompositionGraph, IConfiguration> compose) => _compose = compose;

            public void Configure(CompositionGraph compositionGraph, IConfiguration configuration)
            {
            }

            public void Compose(CompositionGraph compositionGraph, IConfiguration configuration) => _compose(compositionGraph, configuration);
        }
    }
}

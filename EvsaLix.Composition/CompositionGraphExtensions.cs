using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using SimpleInjector;

namespace EvsaLix.Composition
{
    public static class CompositionGraphExtensions
    {
        /// <summary>
        /// Registers <typeparamref name="TImplementation"/> with the lifestyle, then hands its
        /// registration to <paramref name="addServices"/>, so several services can share the one
        /// instance (graph.AddRegistration&lt;IService&gt;(registration)).
        /// </summary>
        public static void AddRegistration<TImplementation>(this CompositionGraph graph, Lifestyle lifestyle, Action<Registration> addServices)
            where TImplementation : class
        {
            if (graph == null) throw new ArgumentNullException(nameof(graph));
            if (lifestyle == null) throw new ArgumentNullException(nameof(lifestyle));
            if (addServices == null) throw new ArgumentNullException(nameof(addServices));

            var registration = lifestyle.CreateRegistration<TImplementation>(graph);
            graph.AddRegistration<TImplementation>(registration);
            addServices(registration);
        }

        /// <summary>
        /// Adds a singleton background runner; a runner type added before is not added twice.
        /// </summary>
        public static void RegisterBackgroundRunner<T>(this CompositionGraph graph)
            where T : class, IBackgroundRunner
        {
            if (graph == null) throw new ArgumentNullException(nameof(graph));
            if (graph.AddBackgroundRunnerType(typeof(T)))
            {
                graph.Collection.Append<IBackgroundRunner, T>(Lifestyle.Singleton);
            }
        }

        /// <summary>
        /// Loads the assemblies beside the program whose file names match, and configures and
        /// composes every composition source they hold (a public class with a parameterless
        /// constructor) that was not composed before.
        /// </summary>
        public static void LoadShellAssemblies(this CompositionGraph graph, IConfiguration configuration, Wildcard fileNameMatcher)
        {
            if (graph == null) throw new ArgumentNullException(nameof(graph));
            if (fileNameMatcher == null) throw new ArgumentNullException(nameof(fileNameMatcher));

            var files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll")
                .Where(f => fileNameMatcher.IsMatch(Path.GetFileName(f)))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
            foreach (var file in files)
            {
                var assembly = Assembly.LoadFrom(file);
                var sourceTypes = assembly.GetExportedTypes()
                    .Where(t => typeof(ICompositionSource).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null);
                foreach (var sourceType in sourceTypes)
                {
                    if (!graph.AddComposedSourceType(sourceType)) continue;
                    var source = (ICompositionSource)Activator.CreateInstance(sourceType);
                    source.Configure(graph, configuration);
                    source.Compose(graph, configuration);
                }
            }
        }
    }
}

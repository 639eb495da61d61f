using System;
using System.Collections.Generic;
using System.IO;
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.UI;
using SimpleInjector;

namespace EvsaLix.Composition
{
    public static class CompositionHostBuilderExtensions
    {
        private const string ApplicationInfoKey = "ApplicationInfo";

        /// <summary>
        /// Registers what the program is (<see cref="IApplicationInfo"/>) and keeps it in the
        /// builder's properties. A program whose assemblies are not marked with their type is
        /// taken to be the application the host is named after.
        /// </summary>
        public static ICompositionHostBuilder UseApplicationInfo(this ICompositionHostBuilder hostBuilder)
        {
            if (hostBuilder == null) throw new ArgumentNullException(nameof(hostBuilder));
            Enum.TryParse(HostName(hostBuilder), out ApplicationTypes namedType);
            var applicationInfo = EvsaLixApplication.FindApplicationInfo(namedType);
            hostBuilder.Properties[ApplicationInfoKey] = applicationInfo;
            return hostBuilder.Compose((graph, _) => graph.RegisterInstance(applicationInfo));
        }

        /// <summary>
        /// Registers the application settings (<see cref="IAppSettings"/>), kept in
        /// "AppSettings.json" in the host's folder of the user's application data.
        /// </summary>
        public static ICompositionHostBuilder UseJsonAppSettings(this ICompositionHostBuilder hostBuilder)
        {
            if (hostBuilder == null) throw new ArgumentNullException(nameof(hostBuilder));
            var filePath = WellKnownWindowsDirectories.ApplicationData.CombineWithFilePath(Path.Combine(HostName(hostBuilder), "AppSettings.json"));
            return hostBuilder.Compose((graph, _) => graph.RegisterSingleton<IAppSettings>(() => new JsonAppSettings(filePath)));
        }

        /// <summary>
        /// Reads the host's command line into a <typeparamref name="T"/>, registers it (also as
        /// <see cref="ApplicationArguments"/>) and returns it.
        /// </summary>
        public static T UseApplicationArguments<T>(this ICompositionHostBuilder hostBuilder) where T : ApplicationArguments, new()
        {
            if (hostBuilder == null) throw new ArgumentNullException(nameof(hostBuilder));
            var arguments = new T();
            arguments.Parse((string[])hostBuilder.Properties[CompositionHostBuilder.ArgumentsKey]);
            hostBuilder.Compose((graph, _) =>
            {
                graph.RegisterInstance(arguments);
                if (typeof(T) != typeof(ApplicationArguments))
                {
                    graph.RegisterInstance<ApplicationArguments>(arguments);
                }
            });
            return arguments;
        }

        /// <summary>
        /// Shell assemblies that ask for an assembly whose name matches get the one the program
        /// has loaded.
        /// </summary>
        public static ICompositionHostBuilder UseSharedAssemblyMatchers(this ICompositionHostBuilder hostBuilder, params Wildcard[] assemblyNameMatchers)
        {
            if (hostBuilder == null) throw new ArgumentNullException(nameof(hostBuilder));
            return hostBuilder.Compose((graph, _) =>
            {
                foreach (var matcher in assemblyNameMatchers)
                {
                    graph.AddSharedAssemblyMatcher(matcher);
                }
            });
        }

        /// <summary>
        /// In the compose step, loads the shell assemblies beside the program whose file names
        /// match and composes their sources (see CompositionGraph.LoadShellAssemblies).
        /// </summary>
        public static ICompositionHostBuilder LoadShellAssemblies(this ICompositionHostBuilder hostBuilder, Wildcard fileNameMatcher)
        {
            if (hostBuilder == null) throw new ArgumentNullException(nameof(hostBuilder));
            return hostBuilder.Compose((graph, configuration) => graph.LoadShellAssemblies(configuration, fileNameMatcher));
        }

        /// <summary>
        /// Adds a singleton shutdown handler, asked in the order the handlers were added.
        /// </summary>
        public static ICompositionHostBuilder UseShutdownHandler<T>(this ICompositionHostBuilder hostBuilder) where T : class, IShutdownHandler
        {
            if (hostBuilder == null) throw new ArgumentNullException(nameof(hostBuilder));
            return hostBuilder.Compose((graph, _) => graph.Collection.Append<IShutdownHandler, T>(Lifestyle.Singleton));
        }

        /// <summary>
        /// The application info UseApplicationInfo stored; false before it was called.
        /// </summary>
        public static bool TryRetrieveApplicationInfo(this IDictionary<string, object> properties, out IApplicationInfo applicationInfo)
        {
            if (properties == null) throw new ArgumentNullException(nameof(properties));
            properties.TryGetValue(ApplicationInfoKey, out var value);
            applicationInfo = value as IApplicationInfo;
            return applicationInfo != null;
        }

        private static string HostName(ICompositionHostBuilder hostBuilder) => (string)hostBuilder.Properties[CompositionHostBuilder.HostNameKey];
    }
}

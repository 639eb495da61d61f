using System;
using System.Threading.Tasks;

namespace EvsaLix.Composition
{
    /// <summary>
    /// Runs a program composed by a host builder.
    /// </summary>
    public static class ProcessHost
    {
        /// <summary>
        /// Creates a builder for the host of this name and command line, lets
        /// <paramref name="configure"/> fill it (building it there or not), builds it, runs its
        /// shell until it closes and returns the exit code; the host is disposed afterwards.
        /// </summary>
        public static async Task<int> RunHostAsync(string[] args, string hostName, Action<ICompositionHostBuilder> configure)
        {
            if (configure == null) throw new ArgumentNullException(nameof(configure));

            var builder = new CompositionHostBuilder(hostName, args);
            configure(builder);
            using (var host = builder.Build())
            {
                return await host.RunAsync().ConfigureAwait(false);
            }
        }
    }
}

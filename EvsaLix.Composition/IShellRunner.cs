using System.Threading.Tasks;

namespace EvsaLix.Composition
{
    /// <summary>
    /// The program's window, registered in the graph by the shell; the host runs it once built.
    /// </summary>
    public interface IShellRunner
    {
        /// <summary>
        /// Shows the shell and completes with the exit code once it has closed. Once the shell is
        /// up it starts the host's background runners
        /// (<see cref="CompositionHost.StartBackgroundRunnersAsync"/>), and it closes only when
        /// <see cref="CompositionHost.RequestShutdownAsync"/> allows it.
        /// </summary>
        Task<int> RunAsync(CompositionHost host);
    }
}

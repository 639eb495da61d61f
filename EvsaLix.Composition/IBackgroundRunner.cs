using System.Threading;
using System.Threading.Tasks;

namespace EvsaLix
{
    /// <summary>
    /// Work the host starts once the shell is up, in the order of the runners' sequences, and
    /// stops when the program shuts down.
    /// </summary>
    public interface IBackgroundRunner : ISequenceable
    {
        Task StartAsync(IProgressChangeHandler progressChangeHandler, CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);
    }
}

using System;
using System.Threading.Tasks;

namespace EvsaLix.Profiling
{
    /// <summary>
    /// Hands processed data to subscribers; disposing the subscription ends it.
    /// </summary>
    public interface IProcessedDataFlow : IAsyncDisposable
    {
        Task<IAsyncDisposable> Subscribe(IProcessedDataHandler handler);
    }
}

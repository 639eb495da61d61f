using System;
using System.Threading.Tasks;

namespace EvsaLix.Profiling
{
    /// <summary>
    /// Hands raw data to subscribers; disposing the subscription ends it.
    /// </summary>
    public interface IRawDataFlow : IAsyncDisposable
    {
        Task<IAsyncDisposable> Subscribe(IRawDataHandler handler);
    }
}

using System;
using System.Threading.Tasks;

namespace EvsaLix.Results
{
    /// <summary>
    /// Hands computed results to subscribers; disposing the subscription ends it.
    /// </summary>
    public interface IResultsFlow
    {
        Task<IAsyncDisposable> Subscribe(IResultValuesHandler handler);
    }
}

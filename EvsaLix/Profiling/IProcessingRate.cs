using System;
using System.Threading.Tasks;

namespace EvsaLix.Profiling
{
    /// <summary>
    /// The rate at which data is processed.
    /// </summary>
    public interface IProcessingRate
    {
        event EventHandler<RateChangeEventArgs> ProcessingRateChanged;

        Task<Rate> GetProcessingRate();
    }
}

using System;
using System.Threading.Tasks;

namespace EvsaLix.DataSource
{
    /// <summary>
    /// The rate at which a source captures data.
    /// </summary>
    public interface ICaptureRate
    {
        event EventHandler<RateChangeEventArgs> CaptureRateChanged;

        Task<Rate> GetCaptureRate();
    }
}

using System.Threading.Tasks;

namespace EvsaLix.Profiling
{
    /// <summary>
    /// A stage of raw data handling; it passes the data on by calling next.
    /// </summary>
    public interface IRawDataHandler
    {
        ValueTask HandleData(IRawData rawData, RawDataHandlerDelegate next);
    }
}

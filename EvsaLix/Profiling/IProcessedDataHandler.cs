using System.Threading.Tasks;

namespace EvsaLix.Profiling
{
    /// <summary>
    /// A stage of processed data handling; it passes the data on by calling next.
    /// </summary>
    public interface IProcessedDataHandler
    {
        ValueTask HandleData(IProcessedData processedData, ProcessedDataHandlerDelegate next);
    }
}

using System.Threading.Tasks;

namespace EvsaLix.Profiling
{
    /// <summary>
    /// Turns raw data into processed data; the raw data stays the caller's.
    /// </summary>
    public interface IRawDataProcessor
    {
        ValueTask<IProcessedData> Process(IRawData rawData);
    }
}

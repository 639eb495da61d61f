/*
 * The next step a processed data handler calls to pass data on.
 */
using System.Threading.Tasks;

namespace EvsaLix.Profiling
{
    public delegate ValueTask ProcessedDataHandlerDelegate(IProcessedData processedData);
}

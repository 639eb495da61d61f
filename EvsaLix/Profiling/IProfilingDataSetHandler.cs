/*
 * A consumer of data sets pairing a processed frame with its results.
 */
using System.Threading.Tasks;

namespace EvsaLix.Profiling
{
    public interface IProfilingDataSetHandler
    {
        ValueTask HandleData(ProfilingDataSet dataSet);
    }
}

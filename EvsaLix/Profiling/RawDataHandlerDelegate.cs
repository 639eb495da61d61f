/*
 * The next step a raw data handler calls to pass data on.
 */
using System.Threading.Tasks;

namespace EvsaLix.Profiling
{
    public delegate ValueTask RawDataHandlerDelegate(IRawData rawData);
}

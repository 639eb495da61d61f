/*
 * A consumer of result value collections, handled asynchronously.
 */
using System.Threading.Tasks;

namespace EvsaLix.Results
{
    public interface IResultValuesHandler
    {
        ValueTask HandleValues(IResultValueCollection resultValues);
    }
}

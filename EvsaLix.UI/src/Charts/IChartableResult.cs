/*
 * Identifies a result value and says whether it may be charted.
 */
using EvsaLix.Results;

namespace EvsaLix.UI.Charts
{
    public interface IChartableResult
    {
        ResultValueIdentifier Identifier { get; }
        bool AllowCharting { get; }
    }
}

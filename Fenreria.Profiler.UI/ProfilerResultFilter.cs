using System.Collections.Generic;
using EvsaLix.Results;
using EvsaLix.UI.Results;

namespace Fenreria.Profiler.UI
{
    /// <summary>
    /// The profiler shows every result the engine has, in the engine's order, as it is.
    /// </summary>
    public sealed class ProfilerResultFilter : IResultFilter
    {
        public bool FilterResult(ResultDefinition resultDefinition) => false;

        public IReadOnlyList<ResultDefinition> SortResults(IReadOnlyList<ResultDefinition> resultDetails) => resultDetails;

        public ResultDefinition TransformResult(ResultDefinition resultDefinition) => resultDefinition;
    }
}

using System.Collections.Generic;
using EvsaLix.Results;

namespace EvsaLix.UI.Results
{
    /// <summary>
    /// Result filter.
    /// </summary>
    public interface IResultFilter
    {
        /// <summary>
        /// Filters the result.
        /// </summary>
        /// <param name="resultDefinition">Result definition.</param>
        /// <returns>True to allow the result through, false to suppress it.</returns>
        bool FilterResult(ResultDefinition resultDefinition);

        /// <summary>
        /// Sorts the results after filtering has been applied.
        /// </summary>
        /// <param name="resultDetails">Valid results.</param>
        /// <returns>Sorted result.</returns>
        IReadOnlyList<ResultDefinition> SortResults(IReadOnlyList<ResultDefinition> resultDetails);

        /// <summary>
        /// Transforms the result.
        /// </summary>
        /// <param name="resultDefinition">Result definition.</param>
        /// <returns>Transformed result.</returns>
        ResultDefinition TransformResult(ResultDefinition resultDefinition);
    }
}

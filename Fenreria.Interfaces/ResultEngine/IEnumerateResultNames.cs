using System.Collections.Generic;
using EvsaLix.Results;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// The results the engine gives, by group, with their display names and descriptions.
    /// </summary>
    public interface IEnumerateResultNames
    {
        IEnumerable<string> EnumerateGroups { get; }

        IEnumerable<ResultDefinition> EnumerateResultsInGroup(string group);

        /// <summary>
        /// The name shown for a result or a group.
        /// </summary>
        string GetDisplayName(string name);

        string GetDescription(string resultName);
    }
}

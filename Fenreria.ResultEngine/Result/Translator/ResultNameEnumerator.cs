using System.Collections.Generic;
using System.Linq;
using EvsaLix.Results;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;

namespace Fenreria.Result.Translator
{
    /// <summary>
    /// The results of the engine's whole frame by group (the result's group, else its
    /// calculation's default group, else the calculation's name), in the order the calculations
    /// made them, each definition naming its group. The libraries give no display texts: a result
    /// or group is shown by its name, with no description.
    /// </summary>
    public class ResultNameEnumerator : IEnumerateResultNames
    {
        private readonly ResultEngineCLT _engine;

        public ResultNameEnumerator(ResultEngineCLT engine)
        {
            _engine = engine;
        }

        public IEnumerable<string> EnumerateGroups => Definitions().Select(d => d.Group).Distinct().ToList();

        public IEnumerable<ResultDefinition> EnumerateResultsInGroup(string group) =>
            Definitions().Where(d => d.Group == group).Select(d => d.Definition).ToList();

        public string GetDisplayName(string name) => name;

        public string GetDescription(string resultName) => string.Empty;

        private IEnumerable<(string Group, ResultDefinition Definition)> Definitions()
        {
            foreach (var result in _engine.GetResults(PartitionManager.FullFrame))
            {
                var calculation = (result as ResultEngine.Result)?.Calculation;
                var group = result.Group ?? calculation?.DefaultGroup ?? calculation?.Name ?? string.Empty;
                var iso = result.ISO && result.ISOReference != null ? new IsoReference(result.ISOReference) : null;
                yield return (group, new GroupedResultDefinition(new ResultIdentifier(result.Name), result.ResultType, calculation?.Name, group,
                    result.StatisticsSupported, result.IsHidden, iso));
            }
        }
    }
}

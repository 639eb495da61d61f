using System.Linq;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Results;
using EvsaLix.UI.Configuration;
using EvsaLix.UI.Results;
using Fenreria.UI.Client.Results;

namespace Fenreria.Profiler.UI
{
    /// <summary>
    /// The results list: every result the (filtered) provider lists, in its groups and in the
    /// provider's order, each shown in its translated value and units and chartable.
    /// </summary>
    public class ResultsViewModel : ResultDisplayCollection
    {
        public ResultsViewModel(IPersisterSelector persisterSelector, IResultsProvider resultsProvider, IResultDisplayInfoProvider2 resultDisplayInfoProvider)
            : base(persisterSelector)
        {
            var groupSort = 1;
            AddGroups(resultsProvider.GetAllResultInfo()
                .Cast<GroupedResultDefinition>()
                .GroupBy(r => r.Group)
                .Select(g =>
                {
                    var resultSort = 1;
                    return new ResultGroup(resultDisplayInfoProvider.GetGroupDisplayInfo(g.Key), g.Select(r =>
                    {
                        var display = new ResultDisplay(resultDisplayInfoProvider.GetResultDisplayInfo(r), r.Identifier.ForFullAperture())
                        {
                            SortOrder = (SortOrder)resultSort++,
                            AllowCharting = true,
                        };
                        display.SetValueListener(resultsProvider.GetTranslatedListener(display.Identifier));
                        return display;
                    }))
                    {
                        GroupSortOrder = (SortOrder)groupSort++,
                    };
                })
                .ToList());
        }

        /// <summary>
        /// The profiler shows every result unless the setup says otherwise.
        /// </summary>
        protected override bool IsResultEnabledByDefault(IResultDisplay resultDisplay) => true;
    }
}

using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Results;

namespace EvsaLix.UI.Results
{
    /// <summary>
    /// How a statistic is shown: the name shown for it and its place among the statistic columns.
    /// </summary>
    public class StatisticDisplayInfo
    {
        public StatisticDisplayInfo(StatisticIdentifier statisticIdentifier, string displayName, SortOrder sortOrder)
        {
            StatisticIdentifier = statisticIdentifier;
            DisplayName = displayName;
            SortOrder = sortOrder;
        }

        public StatisticIdentifier StatisticIdentifier { get; }

        public string DisplayName { get; }

        public SortOrder SortOrder { get; }
    }
}

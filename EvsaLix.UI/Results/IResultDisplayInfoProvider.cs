using System.Threading.Tasks;
using EvsaLix.Results;
using EvsaLix.Results.Apertures;

namespace EvsaLix.UI.Results
{
    /// <summary>
    /// Gives the display information of results, of the groups they belong to and of statistics.
    /// </summary>
    public interface IResultDisplayInfoProvider
    {
        /// <summary>
        /// Null when the result is not known.
        /// </summary>
        Task<ResultDisplayInfo> GetResultDisplayInfo(ResultIdentifier resultIdentifier, ApertureName apertureName);

        /// <summary>
        /// The group the result belongs to.
        /// </summary>
        Task<ResultGroupDisplayInfo> GetGroupDisplayInfo(ResultIdentifier resultIdentifier);

        Task<StatisticDisplayInfo> GetStatisticDisplayInfo(StatisticIdentifier statisticIdentifier);
    }
}

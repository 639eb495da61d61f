/*
 * Looks up display names, descriptions and display info for results, result groups and partitions.
 * The partition lookup accepts either a name or an id.
 */
using EvsaLix.Results;
using EvsaLix.UI.Results;

namespace Fenreria.UI.Client.Results
{
    public interface IResultDisplayInfoProvider2
    {
        ResultGroupDisplayInfo GetGroupDisplayInfo(string group);

        string GetGroupDisplayName(string groupName);

        string GetPartitionDisplayName(string partitionNameOrId);

        string GetResultDescription(string resultName);

        ResultDisplayInfo GetResultDisplayInfo(ResultDefinition result);

        string GetResultDisplayName(string resultName);
    }
}

using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Results;

namespace EvsaLix.UI.Results
{
    /// <summary>
    /// How a result is shown: its definition, the name and description shown for it, whether it
    /// is shown as an ISO result, and its place among the results of its group.
    /// </summary>
    public class ResultDisplayInfo
    {
        public ResultDisplayInfo(ResultDefinition resultDefinition, string displayName, string description)
            : this(resultDefinition, displayName, description, resultDefinition?.IsoReference != null)
        {
        }

        public ResultDisplayInfo(ResultDefinition resultDefinition, string displayName, string description, bool isIso)
        {
            ResultDefinition = resultDefinition;
            DisplayName = displayName;
            Description = description;
            IsIso = isIso;
        }

        public ResultDefinition ResultDefinition { get; }

        public string DisplayName { get; }

        public string Description { get; }

        public bool IsIso { get; }

        public SortOrder SortOrder { get; set; }
    }
}

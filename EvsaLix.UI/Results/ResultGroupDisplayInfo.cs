using EvsaLix.Extensions.ValueTypes;

namespace EvsaLix.UI.Results
{
    /// <summary>
    /// How a group of results is shown: its name (its key), the name shown for it and its place
    /// among the groups.
    /// </summary>
    public class ResultGroupDisplayInfo
    {
        public ResultGroupDisplayInfo(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public SortOrder SortOrder { get; set; }
    }
}

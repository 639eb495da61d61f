namespace EvsaLix.Results
{
    /// <summary>
    /// A result definition placed in a named group (e.g. of a results list); the display name and
    /// description come from the display info, not the definition.
    /// </summary>
    public class GroupedResultDefinition : ResultDefinition
    {
        public GroupedResultDefinition(ResultIdentifier identifier, ResultType resultType, string calculation, string group,
            bool areStatisticsSupported, bool isHidden, IsoReference isoReference)
            : base(identifier, resultType, null, null, calculation, areStatisticsSupported, isHidden, isoReference)
        {
            Group = group;
        }

        public string Group { get; }
    }
}

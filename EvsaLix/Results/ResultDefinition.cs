namespace EvsaLix.Results
{
    /// <summary>
    /// What a result is: its identifier, the kind of value it holds, its names, the calculation
    /// that gives it, whether statistics are kept for it, whether it is hidden, and its ISO
    /// reference if it follows a standard.
    /// </summary>
    public class ResultDefinition
    {
        public ResultDefinition(ResultIdentifier identifier, ResultType resultType, string displayName, string description,
            string calculation, bool areStatisticsSupported, bool isHidden, IsoReference isoReference)
        {
            Identifier = identifier;
            ResultType = resultType;
            DisplayName = displayName;
            Description = description;
            Calculation = calculation;
            AreStatisticsSupported = areStatisticsSupported;
            IsHidden = isHidden;
            IsoReference = isoReference;
        }

        public ResultIdentifier Identifier { get; }

        public ResultType ResultType { get; }

        public string DisplayName { get; }

        public string Description { get; }

        /// <summary>
        /// The name of the calculation that gives the result.
        /// </summary>
        public string Calculation { get; }

        public bool AreStatisticsSupported { get; }

        public bool IsHidden { get; }

        /// <summary>
        /// Null when the result follows no ISO standard.
        /// </summary>
        public IsoReference IsoReference { get; }
    }
}

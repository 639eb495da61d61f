using System.Collections.Generic;

namespace EvsaLix.Results
{
    /// <summary>
    /// The statistics kept for every result that supports statistics.
    /// </summary>
    public static class StatisticIdentifiers
    {
        public static readonly StatisticIdentifier Min = new StatisticIdentifier("Min");
        public static readonly StatisticIdentifier Max = new StatisticIdentifier("Max");
        public static readonly StatisticIdentifier Mean = new StatisticIdentifier("Mean");
        public static readonly StatisticIdentifier StdDev = new StatisticIdentifier("StdDev");

        /// <summary>
        /// The number of values the statistics were taken over.
        /// </summary>
        public static readonly StatisticIdentifier SampleSize = new StatisticIdentifier("SampleSize");

        public static IReadOnlyList<StatisticIdentifier> StandardStatistics { get; } = new[] { Min, Max, Mean, StdDev, SampleSize };
    }
}

/*
 * Column names held back for statistics: min, max, mean, standard deviation and sample size.
 */
namespace EvsaLix.UI.Results
{
    public static class ReservedColumnNames
    {
        public const string MIN = "min";
        public const string MAX = "max";
        public const string MEAN = "mean";
        public const string STANDARD_DEVIATION = "stddev";
        public const string SAMPLE_SIZE = "samplesize";
    }
}

namespace BeamPeek.UI
{
    /// <summary>
    /// One result row of the report: the result's name, value and units, whether it is an ISO
    /// result, and its statistics, each already formatted for display.
    /// </summary>
    public class ReportResultsInfo
    {
        public ReportResultsInfo(string name, string value, string units, bool iso, string min, string max, string mean, string stdDev)
        {
            Name = name;
            Value = value;
            Units = units;
            Iso = iso;
            Min = min;
            Max = max;
            Mean = mean;
            StdDev = stdDev;
        }

        public string Name { get; }
        public string Value { get; }
        public string Units { get; }
        public bool Iso { get; }
        public string Min { get; }
        public string Max { get; }
        public string Mean { get; }
        public string StdDev { get; }
    }
}

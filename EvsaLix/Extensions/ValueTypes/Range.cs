namespace EvsaLix.Extensions.ValueTypes
{
    /// <summary>
    /// The values a setting may take: from Min to Max in steps of Increment.
    /// </summary>
    public class Range<T>
    {
        public Range(T min, T max, T step)
        {
            Min = min;
            Max = max;
            Increment = step;
        }

        public T Min { get; }

        public T Max { get; }

        public T Increment { get; }
    }
}

namespace EvsaLix.Extensions.ValueTypes
{
    /// <summary>
    /// A range whose values are in the given units.
    /// </summary>
    public class RangeWithUnits<T> : Range<T>
    {
        public RangeWithUnits(T min, T max, T step, string units)
            : base(min, max, step)
        {
            Units = units;
        }

        /// <summary>
        /// A range with no step (the default value of T).
        /// </summary>
        public RangeWithUnits(T min, T max, string units)
            : this(min, max, default(T), units)
        {
        }

        public string Units { get; }
    }
}

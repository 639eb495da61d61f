namespace EvsaLix.Extensions.ValueTypes
{
    /// <summary>
    /// A range with the value a setting takes when nothing else was chosen.
    /// </summary>
    public class RangeWithDefault<T> : Range<T>
    {
        /// <summary>
        /// A range with no step (the default value of T).
        /// </summary>
        public RangeWithDefault(T min, T max, T defaultValue)
            : base(min, max, default(T))
        {
            Default = defaultValue;
        }

        public T Default { get; }
    }
}

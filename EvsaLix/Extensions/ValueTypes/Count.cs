namespace EvsaLix.Extensions.ValueTypes
{
    /// <summary>
    /// A number of items. A class, so that "no count" can be null.
    /// </summary>
    public sealed class Count
    {
        public Count(int value) => Value = value;

        public int Value { get; }
    }
}

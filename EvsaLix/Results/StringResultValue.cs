namespace EvsaLix.Results
{
    /// <summary>
    /// A text result value.
    /// </summary>
    public class StringResultValue : IResultValue
    {
        public StringResultValue(string value) => Value = value;

        public string Value { get; }

        public override string ToString() => Value;
    }
}

namespace EvsaLix.Results
{
    /// <summary>
    /// The ISO standard a result follows, as its reference text.
    /// </summary>
    public sealed class IsoReference
    {
        public IsoReference(string value) => Value = value;

        public string Value { get; }

        public override string ToString() => Value;
    }
}

namespace EvsaLix.Extensions.ValueTypes
{
    /// <summary>
    /// A value of an owner that changed from OldValue to NewValue.
    /// </summary>
    public class ValueChange<TOwner, TValue>
    {
        public ValueChange(TOwner owner, TValue oldValue, TValue newValue)
        {
            Owner = owner;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public TOwner Owner { get; }

        public TValue OldValue { get; }

        public TValue NewValue { get; }
    }
}

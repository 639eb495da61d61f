using System;

namespace EvsaLix
{
    /// <summary>
    /// The place of a subscriber among others: lower sequences are served first,
    /// <see cref="Last"/> after all others.
    /// </summary>
    public readonly struct Sequence : IComparable<Sequence>, IEquatable<Sequence>
    {
        public static readonly Sequence Last = new Sequence(int.MaxValue);

        public Sequence(int value) => Value = value;

        public int Value { get; }

        public int CompareTo(Sequence other) => Value.CompareTo(other.Value);

        public bool Equals(Sequence other) => Value == other.Value;

        public override bool Equals(object obj) => obj is Sequence other && Equals(other);

        public override int GetHashCode() => Value;

        /// <summary>
        /// The sequence <paramref name="offset"/> places after <paramref name="sequence"/>.
        /// </summary>
        public static Sequence operator +(Sequence sequence, int offset) => new Sequence(sequence.Value + offset);
    }
}

using System;

namespace EvsaLix.Extensions.ValueTypes
{
    /// <summary>
    /// The place of an item in a sorted list: lower comes first; equal and ordered by the number.
    /// </summary>
    public readonly struct SortOrder : IEquatable<SortOrder>, IComparable<SortOrder>, IComparable
    {
        /// <summary>
        /// Any int is allowed, negatives included.
        /// </summary>
        public SortOrder(int value) => Value = value;

        public int Value { get; }

        public int CompareTo(SortOrder other) => Value.CompareTo(other.Value);

        /// <summary>
        /// null sorts before every SortOrder. A value of another type throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is null)
            {
                return 1;
            }

            if (obj is SortOrder other)
            {
                return CompareTo(other);
            }

            throw new ArgumentException("The object is not a SortOrder.", nameof(obj));
        }

        public bool Equals(SortOrder other) => Value == other.Value;

        public override bool Equals(object obj) => obj is SortOrder other && Equals(other);

        /// <summary>
        /// The hash is the number itself, so equal orders hash alike.
        /// </summary>
        public override int GetHashCode() => Value;

        public override string ToString() => Value.ToString();

        /// <summary>
        /// Explicit, so a plain int is never taken as a SortOrder by accident.
        /// </summary>
        public static explicit operator SortOrder(int value) => new SortOrder(value);

        public static bool operator ==(SortOrder left, SortOrder right) => left.Equals(right);

        public static bool operator !=(SortOrder left, SortOrder right) => !left.Equals(right);
    }
}

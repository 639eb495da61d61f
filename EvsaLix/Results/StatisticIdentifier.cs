/*
 * Wraps a statistic name, rejecting null, so that identifiers with equal names act as the same key
 * in dictionaries and in == comparisons.
 */
using System;

namespace EvsaLix.Results
{
    /// <summary>
    /// Names a statistic kept over a result's values (e.g. "Mean"); equal when the names are.
    /// </summary>
    public sealed class StatisticIdentifier : IEquatable<StatisticIdentifier>
    {
        public StatisticIdentifier(string name) => Name = name ?? throw new ArgumentNullException(nameof(name));

        public string Name { get; }

        public bool Equals(StatisticIdentifier other) => other is not null && Name == other.Name;

        public override bool Equals(object obj) => Equals(obj as StatisticIdentifier);

        public override int GetHashCode() => Name.GetHashCode();

        public override string ToString() => Name;

        /// <summary>
        /// The cast is explicit, so a string becomes an identifier only where written, and a null
        /// string throws in the constructor.
        /// </summary>
        public static explicit operator StatisticIdentifier(string name) => new StatisticIdentifier(name);

        /// <summary>
        /// The static object.Equals handles a null on either side before calling the override, so
        /// null == null is true.
        /// </summary>
        public static bool operator ==(StatisticIdentifier left, StatisticIdentifier right) => Equals(left, right);

        public static bool operator !=(StatisticIdentifier left, StatisticIdentifier right) => !Equals(left, right);
    }
}

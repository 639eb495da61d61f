/*
 * Wraps a Guid as a value type so pooled memories can be compared and hashed by that Guid.
 */
using System;

namespace EvsaLix.Buffers
{
    /// <summary>
    /// Identifies one piece of pooled memory.
    /// </summary>
    public readonly struct PooledMemoryIdentifier : IEquatable<PooledMemoryIdentifier>
    {
        private readonly Guid _value;

        private PooledMemoryIdentifier(Guid value) => _value = value;

        public static PooledMemoryIdentifier FromGuid(Guid value) => new PooledMemoryIdentifier(value);

        /// <summary>
        /// Equal exactly when the wrapped Guids are; no == operator is defined, so compare with
        /// Equals.
        /// </summary>
        public bool Equals(PooledMemoryIdentifier other) => _value == other._value;

        public override bool Equals(object obj) => obj is PooledMemoryIdentifier other && Equals(other);

        public override int GetHashCode() => _value.GetHashCode();
    }
}

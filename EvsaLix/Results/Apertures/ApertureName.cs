using System;

namespace EvsaLix.Results.Apertures
{
    /// <summary>
    /// The name of an aperture; <see cref="Full"/> is the whole frame, named as the partitions name it.
    /// </summary>
    public sealed class ApertureName : IEquatable<ApertureName>
    {
        public static readonly ApertureName Full = new ApertureName("Full Frame");

        public ApertureName(string value) => Value = value ?? throw new ArgumentNullException(nameof(value));

        public string Value { get; }

        public bool Equals(ApertureName other) => other is not null && Value == other.Value;

        public override bool Equals(object obj) => Equals(obj as ApertureName);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value;

        /// <summary>
        /// The name as text, e.g. for a display name.
        /// </summary>
        public static implicit operator string(ApertureName name) => name?.Value;
    }
}

using System;
using EvsaLix.Results.Apertures;

namespace EvsaLix.Results
{
    /// <summary>
    /// Names a result; equal when the names are.
    /// </summary>
    public sealed class ResultIdentifier : IEquatable<ResultIdentifier>
    {
        public ResultIdentifier(string name) => Name = name ?? throw new ArgumentNullException(nameof(name));

        public string Name { get; }

        /// <summary>
        /// This result in the given aperture.
        /// </summary>
        public ResultValueIdentifier ForAperture(ApertureName apertureName) => new ResultValueIdentifier(this, apertureName);

        /// <summary>
        /// This result in the full frame.
        /// </summary>
        public ResultValueIdentifier ForFullAperture() => ForAperture(ApertureName.Full);

        /// <summary>
        /// A result named by its text, as the result engines name them.
        /// </summary>
        public static implicit operator ResultIdentifier(string name) => name == null ? null : new ResultIdentifier(name);

        public bool Equals(ResultIdentifier other) => other is not null && Name == other.Name;

        public override bool Equals(object obj) => Equals(obj as ResultIdentifier);

        public override int GetHashCode() => Name.GetHashCode();

        /// <summary>
        /// The name, as keys built from an identifier spell it.
        /// </summary>
        public override string ToString() => Name;

        public static bool operator ==(ResultIdentifier left, ResultIdentifier right) => Equals(left, right);

        public static bool operator !=(ResultIdentifier left, ResultIdentifier right) => !Equals(left, right);
    }
}

/*
 * Wraps a fraction as a percentage whose Equals, == and hash code all follow that fraction.
 */
using System;

namespace EvsaLix
{
    /// <summary>
    /// A percentage, held as a fraction (1.0 is 100 %); equal when the fractions are.
    /// </summary>
    public sealed class Percentage : IEquatable<Percentage>
    {
        private Percentage(double normalizedValue) => NormalizedValue = normalizedValue;

        public double NormalizedValue { get; }

        public static Percentage FromNormalizedPercentage(double normalizedValue) => new Percentage(normalizedValue);

        /// <summary>
        /// double.Equals treats two NaN fractions as equal, unlike the double == operator.
        /// </summary>
        public bool Equals(Percentage other) => other is not null && NormalizedValue.Equals(other.NormalizedValue);

        public override bool Equals(object obj) => Equals(obj as Percentage);

        public override int GetHashCode() => NormalizedValue.GetHashCode();

        /// <summary>
        /// A null left equals only a null right; otherwise Equals decides.
        /// </summary>
        public static bool operator ==(Percentage left, Percentage right) => left?.Equals(right) ?? right is null;

        public static bool operator !=(Percentage left, Percentage right) => !(left == right);
    }
}

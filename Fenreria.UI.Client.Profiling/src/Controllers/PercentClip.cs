using System;

namespace Fenreria.UI.Client.Controllers
{
    /// <summary>
    /// Immutable low clip percentage, checked when constructed, with its fractional threshold.
    /// </summary>
    public struct PercentClip : IEquatable<PercentClip>
    {
        public PercentClip(double lowClipPercentage)
        {
            // Rejects values outside 0 to 100, both ends included. NaN fails both comparisons and
            // is accepted.
            if (lowClipPercentage < 0 || lowClipPercentage > 100)
            {
                throw new ArgumentException("The clip must be between 0 and 100 inclusive.", nameof(lowClipPercentage));
            }
            
            Percent = lowClipPercentage;
            // Threshold is the percentage as a fraction, for example 25 gives 0.25.
            Threshold = lowClipPercentage / 100.0d;
        }

        /// <summary>Returns a value indicating whether this instance is equal to a specified object.</summary>
        /// <returns>true if <paramref name="other">PercentClip</paramref> is equal to this instance; otherwise, false.</returns>
        public bool Equals(PercentClip other)
        {
            // Compares only Percent, since Threshold is always derived from it.
            return Percent.Equals(other.Percent);
        }

        /// <summary>Returns a value indicating whether this instance is equal to a specified object.</summary>
        /// <returns>true if <paramref name="obj">obj</paramref> is a PercentClip and has the same value as this instance; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return obj is PercentClip && this.Equals((PercentClip) obj);
        }

        public override int GetHashCode()
        {
            return this.Percent.GetHashCode();
        }

        public static bool operator ==(PercentClip left, PercentClip right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(PercentClip left, PercentClip right)
        {
            return !left.Equals(right);
        }

        public double Percent { get; }

        public double Threshold { get; }
    }
}

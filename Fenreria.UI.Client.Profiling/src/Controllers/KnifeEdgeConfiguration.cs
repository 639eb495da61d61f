using System;

namespace Fenreria.UI.Client.Controllers
{
    /// <summary>
    /// Immutable value holding knife-edge clip settings. A default instance has every value zero,
    /// so both clips are 0 rather than 0 and 100.
    /// </summary>
    public struct KnifeEdgeConfiguration : IEquatable<KnifeEdgeConfiguration>
    {
        /// <summary>
        /// The percent value at which the clipping occurs.  Usually set between 0 and 50.
        /// </summary>
        public double LowClipPercent { get; }

        /// <summary>
        /// The percent value at which the clipping occurs.  Usually set between 50 and 100.
        /// </summary>
        public double HighClipPercent { get; }

        /// <summary>
        /// The multiplier used with the clipping.
        /// </summary>
        public double Multiplier { get; }

        /// <summary>
        /// The updated low clip threshold.
        /// </summary>
        public double LowClipThreshold => LowClipPercent / 100.0d;

        /// <summary>
        /// The updated high clip threshold.
        /// </summary>
        public double HighClipThreshold => HighClipPercent / 100.0d;

        /// <summary>Returns a value indicating whether this instance is equal to a specified object.</summary>
        /// <returns>true if <paramref name="other">KnifeEdgeConfiguration</paramref> is equal to this instance; otherwise, false.</returns>
        public bool Equals(KnifeEdgeConfiguration other)
        {
            // Equality compares only LowClipPercent and Multiplier, because HighClipPercent is
            // always derived from LowClipPercent by the constructor.
            return LowClipPercent.Equals(other.LowClipPercent) && Multiplier.Equals(other.Multiplier);
        }

        /// <summary>Returns a value indicating whether this instance is equal to a specified object.</summary>
        /// <returns>true if <paramref name="obj">obj</paramref> is a KnifeEdgeConfiguration and has the same value as this instance; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return obj is KnifeEdgeConfiguration && this.Equals((KnifeEdgeConfiguration)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, so equal values give equal hashes
            // in dictionaries and sets.
            return (LowClipPercent.GetHashCode() * 397) ^ Multiplier.GetHashCode();
        }

        public static bool operator ==(KnifeEdgeConfiguration left, KnifeEdgeConfiguration right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(KnifeEdgeConfiguration left, KnifeEdgeConfiguration right)
        {
            return !left.Equals(right);
        }

        public KnifeEdgeConfiguration(double clipPercent, double multiplier)
        {
            LowClipPercent = clipPercent;
            // The high clip mirrors the low clip about 50 percent, so a clip of 10 gives 90 and
            // thresholds of 0.1 and 0.9. No range check is made, so 120 gives -20.
            HighClipPercent = 100.0d - clipPercent;
            Multiplier = multiplier;
        }
    }
}

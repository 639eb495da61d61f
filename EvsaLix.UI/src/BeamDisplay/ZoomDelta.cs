/*
 * Immutable value pairing a zoom scale change with the point where it applies, with value equality
 * over both fields.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace EvsaLix.UI.BeamDisplay
{
    public struct ZoomDelta : IEquatable<ZoomDelta>
    {
        public double ScaleDelta { get; }
        public Point Location { get; }

        public ZoomDelta(double scaleDelta, Point location)
        {
            ScaleDelta = scaleDelta;
            Location = location;
        }

        public override bool Equals(object obj)
        {
            return obj is ZoomDelta delta && Equals(delta);
        }

        public bool Equals(ZoomDelta other)
        {
            // Exact double comparison: a NaN ScaleDelta makes a value unequal even to itself, and
            // 0.0 equals -0.0.
            return ScaleDelta == other.ScaleDelta &&
                   EqualityComparer<Point>.Default.Equals(Location, other.Location);
        }

        public override int GetHashCode()
        {
            // Combines both field hashes by multiply-and-add, so values that compare equal through
            // Equals produce equal hashes.
            var hashCode = -1478714669;
            hashCode = hashCode * -1521134295 + ScaleDelta.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<Point>.Default.GetHashCode(Location);
            return hashCode;
        }

        public static bool operator ==(ZoomDelta left, ZoomDelta right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ZoomDelta left, ZoomDelta right)
        {
            return !(left == right);
        }
    }
}

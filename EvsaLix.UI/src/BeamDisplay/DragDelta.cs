/*
 * Immutable pair of pointer positions plus the X and Y displacement between them, which
 * PanZoomMonitor.PanByDelta adds to its pan offset.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace EvsaLix.UI.BeamDisplay
{
    public struct DragDelta : IEquatable<DragDelta>
    {
        public Point From { get; }
        public Point To { get; }

        public double DeltaX { get; }
        public double DeltaY { get; }

        public DragDelta(Point from, Point to)
        {
            From = from;
            To = to;
            // The delta is To minus From. From (10, 20) to (15, 12) gives DeltaX 5 and DeltaY -8,
            // and default(DragDelta) is all zero.
            DeltaX = to.X - from.X;
            DeltaY = to.Y - from.Y;
        }

        public override bool Equals(object obj)
        {
            return obj is DragDelta other && Equals(other);
        }

        public bool Equals(DragDelta other)
        {
            // The deltas follow from the points, so this amounts to comparing both endpoints. The
            // doubles are compared with exact ==.
            return EqualityComparer<Point>.Default.Equals(From, other.From) && EqualityComparer<Point>.Default.Equals(To, other.To) && DeltaX == other.DeltaX && DeltaY == other.DeltaY;
        }

        public override int GetHashCode()
        {
            // Multiply-and-add mixing over the same four values that Equals compares, so equal
            // values give equal hashes.
            var hashCode = -191548404;
            hashCode = hashCode * -1521134295 + EqualityComparer<Point>.Default.GetHashCode(From);
            hashCode = hashCode * -1521134295 + EqualityComparer<Point>.Default.GetHashCode(To);
            hashCode = hashCode * -1521134295 + DeltaX.GetHashCode();
            hashCode = hashCode * -1521134295 + DeltaY.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(DragDelta left, DragDelta right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DragDelta left, DragDelta right)
        {
            return !(left == right);
        }
    }
}

using System;

namespace EvsaLix.UI.Charts
{
    /// <summary>
    /// Represents a value to be charted
    /// </summary>
    public sealed class ChartValue : IEquatable<ChartValue>
    {
        /// <summary>
        /// Instantiates a new instance of the <see cref="ChartValue"/> type.
        /// </summary>
        public ChartValue(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Gets the x-axis value.
        /// </summary>
        public double X { get; }

        /// <summary>
        /// Gets the y-axis value.
        /// </summary>
        public double Y { get; }

        /// <inheritdoc />
        public bool Equals(ChartValue other)
        {
            // Here == resolves to the operator below, and object.Equals returns false for a null
            // argument, so this does not recurse.
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // double.Equals treats NaN as equal to NaN, unlike ==. Two values of (NaN, 1) are
            // therefore equal, and the hash code agrees with this.
            return X.Equals(other.X) && Y.Equals(other.Y);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return obj is ChartValue other && Equals(other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash combines both coordinates, so (1, 2) and (2, 1) usually hash differently,
            // while equal values always hash the same.
            return HashCode.Combine(X, Y);
        }

        /// <inheritdoc />
        public static bool operator ==(ChartValue left, ChartValue right)
        {
            // object.Equals treats two nulls as equal and one null as unequal. Otherwise it defers
            // to the overridden Equals.
            return Equals(left, right);
        }

        /// <inheritdoc />
        public static bool operator !=(ChartValue left, ChartValue right)
        {
            return !Equals(left, right);
        }
    }
}

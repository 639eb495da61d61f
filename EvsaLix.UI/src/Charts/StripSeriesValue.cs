/*
 * An immutable sample value of a named chart series at a moment in time, with value equality.
 */
using System;

namespace EvsaLix.UI.Charts
{
	public class StripSeriesValue: IEquatable<StripSeriesValue>
	{
		public StripSeriesValue(string seriesName, DateTime timestamp, double value)
		{
			SeriesName = seriesName;
			Timestamp = timestamp;
			Value = value;
		}

		public string SeriesName { get; }

		public DateTime Timestamp { get; }

		public double Value { get; }

		public bool Equals(StripSeriesValue? other)
		{
			if (other is null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// Equality compares only Timestamp and Value. SeriesName is ignored, so samples from
			// different series with the same time and value are equal.
			return Timestamp.Equals(other.Timestamp) && Value.Equals(other.Value);
		}

		public override bool Equals(object? obj)
		{
			if (obj is null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// The exact runtime types must match, so an instance of a derived class never equals a
			// base instance.
			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((StripSeriesValue) obj);
		}

		public override int GetHashCode()
		{
			// The hash uses the same two fields as equality. Equal samples therefore hash alike,
			// whatever their series names.
			return (Timestamp.GetHashCode() * 397) ^ Value.GetHashCode();
		}

		public static bool operator ==(StripSeriesValue? left, StripSeriesValue? right)
		{
			// The static object.Equals handles null on either side before it calls the overridden
			// Equals.
			return Equals(left, right);
		}

		public static bool operator !=(StripSeriesValue? left, StripSeriesValue? right)
		{
			return !Equals(left, right);
		}
	}
}

/*
 * Stores one beam-width measurement at an axial position and gives points value equality over both
 * numbers, so they can be compared or used as keys.
 */
using System;

namespace BeamPeek.Interfaces.ResultEngine
{
	public struct CausticDataPoint : IEquatable<CausticDataPoint>
	{
		public double ZLocation { get; set; }
		public double BeamWidth { get; set; }

		public CausticDataPoint(double zlocation, double beamWidth)
		{
			ZLocation = zlocation;
			BeamWidth = beamWidth;
		}

		public override bool Equals(object obj)
		{
			if (obj is CausticDataPoint)
			{
				var otherValue = (CausticDataPoint)obj;

				// The doubles are compared exactly, so a NaN in either field makes a point unequal
				// even to itself.
				if (this.ZLocation == otherValue.ZLocation
					&& this.BeamWidth == otherValue.BeamWidth)
				{
					return true;
				}
			}

			return false;
		}

		public override int GetHashCode()
		{
			var hashCode = 930365342;
			// Each field is weighted by its position, so swapping the two values usually changes
			// the hash.
			hashCode = hashCode * -1521134295 + ZLocation.GetHashCode();
			hashCode = hashCode * -1521134295 + BeamWidth.GetHashCode();
			return hashCode;
		}

		public bool Equals(CausticDataPoint other)
		{
			// The point is boxed and passed to the object overload, so every equality path uses
			// one comparison.
			return this.Equals((object)other);
		}

		public static bool operator ==(CausticDataPoint left, CausticDataPoint right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(CausticDataPoint left, CausticDataPoint right)
		{
			return !(left == right);
		}
	}
}

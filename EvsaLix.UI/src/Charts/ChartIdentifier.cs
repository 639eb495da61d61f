/*
 * Value key for one result value shown in one chart host. Two identifiers are equal when both
 * parts are equal by their own Equals, and either part may be null, so instances work as
 * dictionary or set keys.
 */
using EvsaLix.Results;
using System;

namespace EvsaLix.UI.Charts
{
    public sealed class ChartIdentifier : IEquatable<ChartIdentifier>
    {
        public ChartIdentifier(ResultValueIdentifier resultValueIdentifier, ChartHost host)
        {
            ResultValueIdentifier = resultValueIdentifier;
            Host = host;
        }

        public ResultValueIdentifier ResultValueIdentifier { get; }
        public ChartHost Host { get; }

        #region Equality members

        public bool Equals(ChartIdentifier other)
        {
            if (ReferenceEquals(null, other)) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            return Equals(ResultValueIdentifier, other.ResultValueIdentifier) && Equals(Host, other.Host);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            // The is check rejects null and other types before the typed comparison.
            return obj is ChartIdentifier && Equals((ChartIdentifier)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The first part's hash is multiplied by 397 before the XOR, so swapping the two
                // parts tends to change the result. A null part contributes 0, and unchecked lets
                // the product wrap on overflow.
                return ((ResultValueIdentifier != null ? ResultValueIdentifier.GetHashCode() : 0) * 397)
                                 ^ (Host != null ? Host.GetHashCode() : 0);
            }
        }

        public static bool operator ==(ChartIdentifier left, ChartIdentifier right) {return Equals(left, right); }

        public static bool operator !=(ChartIdentifier left, ChartIdentifier right) {return !Equals(left, right); }

        #endregion
    }
}

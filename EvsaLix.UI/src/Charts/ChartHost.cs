/*
 * Identity token for a chart host. Each instance gets a fresh GUID when constructed, and equality,
 * hashing and both operators use only that GUID. As a result, two separately created hosts compare
 * unequal even though they hold no other state.
 */
using System;

namespace EvsaLix.UI.Charts
{
    public sealed class ChartHost : IEquatable<ChartHost>
    {
        public ChartHost()
        {
            Id = Guid.NewGuid();
        }

        public Guid Id { get; }

        #region Equality Members

        public bool Equals(ChartHost other)
        {
            if (ReferenceEquals(null, other)) { return false; }
            if (ReferenceEquals(this, other)) { return true; }
            return Id.Equals(other.Id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            // The class is sealed, so this check only rejects objects of other types.
            if (obj.GetType() != GetType()) { return false; }
            return Equals((ChartHost)obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Static Equals handles null on either side before calling the typed Equals.
        /// </summary>
        public static bool operator ==(ChartHost left, ChartHost right) { return Equals(left, right); }

        public static bool operator !=(ChartHost left, ChartHost right) { return !Equals(left, right); }

        #endregion
    }
}

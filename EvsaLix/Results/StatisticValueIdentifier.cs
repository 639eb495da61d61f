/*
 * Adds a required statistic to a result-and-aperture identifier, so equality, hashing and display
 * names all take the statistic into account.
 */
using System;
using EvsaLix.Results.Apertures;

namespace EvsaLix.Results
{
    /// <summary>
    /// Names a statistic of a result in one aperture; equal when result, aperture and statistic
    /// are.
    /// </summary>
    public sealed class StatisticValueIdentifier : ResultValueIdentifier
    {
        public StatisticValueIdentifier(ResultIdentifier resultIdentifier, ApertureName apertureName, StatisticIdentifier statisticIdentifier)
            : base(resultIdentifier, apertureName)
        {
            StatisticIdentifier = statisticIdentifier ?? throw new ArgumentNullException(nameof(statisticIdentifier));
        }

        public StatisticIdentifier StatisticIdentifier { get; }

        /// <summary>
        /// The cast cannot fail because base.Equals already required other to have exactly this
        /// runtime type.
        /// </summary>
        public override bool Equals(ResultValueIdentifier other) =>
            base.Equals(other) && StatisticIdentifier.Equals(((StatisticValueIdentifier)other).StatisticIdentifier);

        public override int GetHashCode() => base.GetHashCode() * 397 ^ StatisticIdentifier.GetHashCode();

        /// <summary>
        /// The statistic joins the name before the base adds the aperture, so "Power" with Mean in
        /// aperture A reads "Power Mean (A)".
        /// </summary>
        public override string GetDisplayableName(string displayName) =>
            base.GetDisplayableName($"{displayName} {StatisticIdentifier.Name}");
    }
}

using System;
using EvsaLix.Results.Apertures;

namespace EvsaLix.Results
{
    /// <summary>
    /// Names a result in one aperture; equal when result and aperture are (and, for a
    /// <see cref="StatisticValueIdentifier"/>, the statistic).
    /// </summary>
    public class ResultValueIdentifier : IEquatable<ResultValueIdentifier>
    {
        public ResultValueIdentifier(ResultIdentifier resultIdentifier, ApertureName apertureName)
        {
            ResultIdentifier = resultIdentifier ?? throw new ArgumentNullException(nameof(resultIdentifier));
            ApertureName = apertureName ?? throw new ArgumentNullException(nameof(apertureName));
        }

        /// <summary>
        /// The result in the full frame.
        /// </summary>
        public ResultValueIdentifier(ResultIdentifier resultIdentifier)
            : this(resultIdentifier, ApertureName.Full)
        {
        }

        public ResultIdentifier ResultIdentifier { get; }

        public ApertureName ApertureName { get; }

        /// <summary>
        /// The given statistic of this result in this aperture.
        /// </summary>
        public StatisticValueIdentifier ForStatistic(StatisticIdentifier statisticIdentifier) =>
            new StatisticValueIdentifier(ResultIdentifier, ApertureName, statisticIdentifier);

        /// <summary>
        /// The result's display name as shown for this value: the aperture is added in brackets
        /// unless it is the full frame.
        /// </summary>
        public virtual string GetDisplayableName(string displayName) =>
            ApertureName.Equals(ApertureName.Full) ? displayName : $"{displayName} ({ApertureName.Value})";

        public virtual bool Equals(ResultValueIdentifier other) =>
            other is not null && other.GetType() == GetType() &&
            ResultIdentifier.Equals(other.ResultIdentifier) && ApertureName.Equals(other.ApertureName);

        public override bool Equals(object obj) => Equals(obj as ResultValueIdentifier);

        public override int GetHashCode() => ResultIdentifier.GetHashCode() * 397 ^ ApertureName.GetHashCode();

        public static bool operator ==(ResultValueIdentifier left, ResultValueIdentifier right) => Equals(left, right);

        public static bool operator !=(ResultValueIdentifier left, ResultValueIdentifier right) => !Equals(left, right);
    }
}

using System;
using EvsaLix.Results.Apertures;

namespace EvsaLix.Results
{
    /// <summary>
    /// Names a result in one aperture; equal when result and aperture are.
    /// </summary>
    public sealed class ResultValueIdentifier : IEquatable<ResultValueIdentifier>
    {
        public ResultValueIdentifier(ResultIdentifier resultIdentifier, ApertureName apertureName)
        {
            ResultIdentifier = resultIdentifier ?? throw new ArgumentNullException(nameof(resultIdentifier));
            ApertureName = apertureName ?? throw new ArgumentNullException(nameof(apertureName));
        }

        public ResultIdentifier ResultIdentifier { get; }

        public ApertureName ApertureName { get; }

        public bool Equals(ResultValueIdentifier other) =>
            other is not null && ResultIdentifier.Equals(other.ResultIdentifier) && ApertureName.Equals(other.ApertureName);

        public override bool Equals(object obj) => Equals(obj as ResultValueIdentifier);

        public override int GetHashCode() => ResultIdentifier.GetHashCode() * 397 ^ ApertureName.GetHashCode();
    }
}

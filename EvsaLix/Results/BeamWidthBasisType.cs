namespace EvsaLix.Results
{
    /// <summary>
    /// The method a beam width is measured by. Undefined is the default; NotSet and Unknown stand
    /// for a basis that was not read or not recognised.
    /// </summary>
    public enum BeamWidthBasisType
    {
        Undefined,
        NotSet,
        Unknown,
        D4Sigma,
        D4SigmaLine,
        ISOD4Sigma,
        SecondMoment,
        ThreeSigma,
        SA,
        EPSA,
        Raw,
        Intensity,
        Width,
        Percent,
        ValuePercent,
        PercentPeak,
        PercentOfPeak,
        PercentOfMaximum,
        PercentAboveMaximum,
        PercentTotal,
        PercentIntegrated,
        PercentIntegratedLine,
        PercentOpticalDensities,
        IsoOpticalDensities,
        KnifeEdge1090,
        KnifeEdge1684,
        KnifeEdgeProgrammable,
        MovingSlit,
        SmallestSlit,
        SmallestAperture,
        ApertureDiameter,
        GaussianBoundingBox,
        LocalGaussian,
        AfnorBest2Sigma,
        AfnorBest4Sigma,
        /// <summary>The client's knife edge basis: the result libraries' programmable knife edge.</summary>
        KnifeEdge = KnifeEdgeProgrammable,
        /// <summary>The client's percent clip basis: the libraries' programmable smallest aperture.</summary>
        PercentClip = SmallestAperture,
        SMALLEST_APERTURE = SmallestAperture,
    }
}

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Settings nodes of the programmable calculations; spellings of one node share a value.
    /// </summary>
    public enum ProgrammableCalculationNames
    {
        AveragePulsePowerCalculationName = 1,
        EfficiencyCalculationName,
        PeakPulsePower,
        KNIFE_EDGE,
        KnifeEdge = KNIFE_EDGE,
        KnifeEdgeSettings = KNIFE_EDGE,
        MOVING_SLIT,
        PercentPeak,
        PercentTotalClip,
        SmallestAperture,
        BeamWidthBasis,
        Beamwidth = BeamWidthBasis,
    }
}

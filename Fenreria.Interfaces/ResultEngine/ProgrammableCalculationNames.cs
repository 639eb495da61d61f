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
        /// <summary>Adding settings (none needed) starts the positional stability over.</summary>
        PositionalStability,
        /// <summary>Adding settings has the positional stability put its Points and Frame in this node.</summary>
        WriteToFile,
        /// <summary>Settings added (PositionalStabilitySettings) replace the positional stability's data.</summary>
        ReadFromFile,
    }
}

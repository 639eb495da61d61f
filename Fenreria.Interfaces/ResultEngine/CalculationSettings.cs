namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>Keys of the pulse power settings nodes; PulseWidth is in µs.</summary>
    public enum PulseSettings
    {
        PulseRate,
        PulseWidth,
    }

    /// <summary>Keys of the efficiency settings node.</summary>
    public enum EfficiencySettings
    {
        ExpectedOutput,
        EnergyMonitorType,
    }

    /// <summary>Keys of the knife-edge settings node; the programmable clip is the low clip.</summary>
    public enum KnifeEdgeSettings
    {
        CLIP,
        ProgrammableClip = CLIP,
        LowClipThreshold = CLIP,
        MULTIPLIER,
        Multiplier = MULTIPLIER,
    }

    /// <summary>Keys of the moving-slit settings node.</summary>
    public enum MovingSlitSettings
    {
        PERCENT_PEAK_CLIP,
    }

    /// <summary>Keys of the percent-of-peak settings node.</summary>
    public enum PercentPeakSettings
    {
        ClipPercent,
    }

    /// <summary>Keys of the beam-width basis settings node; all spellings name the one basis.</summary>
    public enum BeamWidthBasisSettings
    {
        BeamWidth,
        BeamWidthBasisType = BeamWidth,
        BeamWidthBasisOption = BeamWidth,
        Basis = BeamWidth,
    }

    /// <summary>Keys of the programmable smallest aperture settings node; both spellings name the clip.</summary>
    public enum SmallestApertureSettings
    {
        SmallestApertureValue,
        Threshold = SmallestApertureValue,
    }
}

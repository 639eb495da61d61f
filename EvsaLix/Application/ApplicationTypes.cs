namespace EvsaLix.Application
{
    /// <summary>
    /// The application a program runs as; calculations are filtered and configured by it.
    /// </summary>
    public enum ApplicationTypes
    {
        Undefined,
        BeamPeek,
        BeamGage,
        BeamGagePro,
        BeamMic,
        BeamSquared,
        BeamWatch,
        Beam_CCD,
        CurveFit,
        DynamicPhaseMeasurement,
        HPCamAnalyzer1xxx,
        IR,
        Industrial,
        Interactive,
        LBPSeries,
        LegacyHPCam,
        MMF_IMAGING,
        Measure,
        Medical,
        Mivelin,
        ModeCheck,
        OSA90FE,
        Phosphor,
        PwrMap,
        ScanSlit,
        Tree,
        UVIR,
        Verify,
    }
}

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Keys of the result translator and of the values it and the result engine hand out:
    /// "ResultCurrentValue.result.partitionId" and "StatisticValue.result.statistic.partitionId",
    /// each optionally followed by ".Displayed". The spellings of one key share a value.
    /// </summary>
    public enum ResultTranslatorInterfaces
    {
        /// <summary>The result engine (on the translator).</summary>
        RESULT_ENGINE,
        ResultCurrentValue,
        StatisticValue,
        /// <summary>The results by group with their names (IEnumerateResultNames).</summary>
        ENUMERATOR,
        /// <summary>The units chosen (TranslationSettings).</summary>
        ITranslationSettingsTrunkLabel,
        LengthTranslator,
        DistanceTranslator,
        AngleTranslator,
        XCoordTranslator,
        YCoordTranslator,
        /// <summary>Pixel values in the camera's intensity units (IPETranslator).</summary>
        PETranslator,
        /// <summary>Pixel intensities in the camera's counts (ITranslateResults).</summary>
        Intensity,
        /// <summary>Result groups whose values are shown as they are: no translator is served.</summary>
        BeamMode,
        Misc,
        RayMatrix,
        /// <summary>BeamPeek's energy, energy-density, percent and power results.</summary>
        RESULT_TRANSLATOR_ENERGY,
        RESULT_TRANSLATOR_ENERGYDENSITY,
        RESULT_TRANSLATOR_PERCENT,
        RESULT_TRANSLATOR_POWER,
        /// <summary>"IFluenceTranslator.result": that result's fluence translator.</summary>
        IFluenceTranslator,
        ResultEngine = RESULT_ENGINE,
        IEnumerateResultNamesTrunkLabel = ENUMERATOR,
        Length = LengthTranslator,
        Distance = DistanceTranslator,
        Angle = AngleTranslator,
        XCoordinateTranslator = XCoordTranslator,
        YCoordinateTranslator = YCoordTranslator,
        DegreesTranslator = AngleTranslator,
        /// <summary>"XCoordinate.result": the X coordinate translator for that result.</summary>
        XCoordinate = XCoordTranslator,
        YCoordinate = YCoordTranslator,
        /// <summary>Aperture sizes and positions are lengths on the frame.</summary>
        Aperture = LengthTranslator,
        RESULT_TRANSLATOR_MICRON = LengthTranslator,
        /// <summary>Wavefront radii of curvature are distances along the beam.</summary>
        Wavefront = DistanceTranslator,
    }

    /// <summary>
    /// The last segments a value key may have.
    /// </summary>
    public enum ResultTranslatorProperties
    {
        Displayed,
    }
}

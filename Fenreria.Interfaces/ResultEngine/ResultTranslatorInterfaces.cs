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
    }

    /// <summary>
    /// The last segments a value key may have.
    /// </summary>
    public enum ResultTranslatorProperties
    {
        Displayed,
    }
}

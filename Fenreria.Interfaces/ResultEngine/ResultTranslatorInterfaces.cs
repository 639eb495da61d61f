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
        ResultEngine = RESULT_ENGINE,
    }

    /// <summary>
    /// The last segments a value key may have.
    /// </summary>
    public enum ResultTranslatorProperties
    {
        Displayed,
    }
}

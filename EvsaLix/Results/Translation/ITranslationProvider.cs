namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// Gives the translator for each type of result, and the unit settings they follow.
    /// </summary>
    public interface ITranslationProvider
    {
        TranslationSettings Settings { get; }

        IResultValueTranslator GetTranslator(ResultType resultType);
    }
}

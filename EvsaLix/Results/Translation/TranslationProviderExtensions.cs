namespace EvsaLix.Results.Translation
{
    public static class TranslationProviderExtensions
    {
        /// <summary>
        /// The translator for the result type, as the translator interface expected of it.
        /// </summary>
        public static T GetTranslator<T>(this ITranslationProvider translationProvider, ResultType resultType)
            where T : class, IResultValueTranslator
        {
            return (T)translationProvider.GetTranslator(resultType);
        }
    }
}

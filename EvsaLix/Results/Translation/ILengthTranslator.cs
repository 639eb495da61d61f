namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// Translates lengths.
    /// </summary>
    public interface ILengthTranslator : IResultValueTranslator
    {
    }
}

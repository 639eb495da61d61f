namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// Translates pixel intensity (counts) into power or energy.
    /// </summary>
    public interface IPETranslator : IResultValueTranslator
    {
    }
}

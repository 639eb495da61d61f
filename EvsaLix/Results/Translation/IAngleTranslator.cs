namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// Translates angles.
    /// </summary>
    public interface IAngleTranslator : IResultValueTranslator
    {
    }
}

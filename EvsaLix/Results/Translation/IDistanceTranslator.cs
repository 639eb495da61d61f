namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// Translates distances along the beam.
    /// </summary>
    public interface IDistanceTranslator : IResultValueTranslator
    {
    }
}

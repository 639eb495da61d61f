namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// A translator whose state (its units) can change; a translator that tells its listeners of
    /// the changes also serves server changes.
    /// </summary>
    public interface ITranslateResults : IResultValueTranslator
    {
    }
}

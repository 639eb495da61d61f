namespace EvsaLix
{
    /// <summary>
    /// Reads and writes metadata by key.
    /// </summary>
    public interface IMetadataSettable : IMetadataProvider
    {
        void SetMetadata<T>(string key, T value);
    }
}

namespace EvsaLix
{
    /// <summary>
    /// Reads metadata by key.
    /// </summary>
    public interface IMetadataProvider
    {
        /// <summary>
        /// The value under the key, or the default of <typeparamref name="T"/> when there is none
        /// of that type.
        /// </summary>
        T GetMetadata<T>(string key);
    }
}

/*
 * Keeps values of any type under string keys in a concurrent dictionary that several threads may
 * use at once.
 */
using System.Collections.Concurrent;

namespace EvsaLix.Buffers
{
    /// <summary>
    /// Thread-safe metadata store.
    /// </summary>
    public sealed class MetadataContainer : IMetadataSettable
    {
        private readonly ConcurrentDictionary<string, object> _metadata = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// A missing key and a stored value of another type both give default(T).
        /// </summary>
        public T GetMetadata<T>(string key) => _metadata.TryGetValue(key, out var value) && value is T typed ? typed : default;

        public void SetMetadata<T>(string key, T value) => _metadata[key] = value;

        public void ClearMetadata() => _metadata.Clear();
    }
}

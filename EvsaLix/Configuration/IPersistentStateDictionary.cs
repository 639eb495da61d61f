using System.Collections.Generic;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// Named state values; a value may itself be a state dictionary, so states nest. The indexer
    /// gives null for a missing key.
    /// </summary>
    public interface IPersistentStateDictionary : IDictionary<string, object>
    {
        new object this[string key] { get; set; }

        /// <summary>
        /// Reads a value of type T. A missing key or a value of another type gives false and
        /// default(T).
        /// </summary>
        bool TryGetValue<T>(string key, out T value);
    }
}

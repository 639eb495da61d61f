using System.Collections.Generic;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// Saved state by key; the indexer gives null for a missing key.
    /// </summary>
    public interface IPersistentStateDictionary : IDictionary<string, object>
    {
        new object this[string key] { get; set; }
    }
}

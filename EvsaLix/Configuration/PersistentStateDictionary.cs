using System.Collections.Generic;

namespace EvsaLix.Configuration
{
    public class PersistentStateDictionary : Dictionary<string, object>, IPersistentStateDictionary
    {
        /// <summary>
        /// The value under the key, null when there is none.
        /// </summary>
        public new object this[string key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }
    }
}

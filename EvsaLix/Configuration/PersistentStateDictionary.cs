using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// A string-keyed dictionary of state values. It is serializable so a state can cross a
    /// remoting boundary or be written to a file.
    /// </summary>
    [Serializable]
    public class PersistentStateDictionary : Dictionary<string, object>, IPersistentStateDictionary
    {
        public PersistentStateDictionary()
        {
        }

        protected PersistentStateDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// The value under the key, null when there is none.
        /// </summary>
        public new object this[string key]
        {
            get => base.TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }

        /// <inheritdoc />
        public bool TryGetValue<T>(string key, out T value)
        {
            if (key != null && base.TryGetValue(key, out object stored) && stored is T typed)
            {
                value = typed;
                return true;
            }

            value = default(T);
            return false;
        }
    }
}

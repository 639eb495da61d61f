using System;
using System.Collections.Generic;

namespace EvsaLix.Configuration
{
    public static class PersistentStateDictionaryExtensions
    {
        /// <summary>
        /// The value of type T under the key; throws when the key is missing or holds another type.
        /// </summary>
        public static T GetValue<T>(this IPersistentStateDictionary state, string key)
        {
            if (!state.ContainsKey(key)) throw new KeyNotFoundException($"The state has no value {key}.");
            if (!state.TryGetValue(key, out T value)) throw new InvalidCastException($"The state value {key} is not a {typeof(T).Name}.");
            return value;
        }

        /// <summary>
        /// Passes the value of type T under the key to apply, or the default value when the key is
        /// missing or holds another type; true when the stored value was applied.
        /// </summary>
        public static bool TryApplyValue<T>(this IPersistentStateDictionary state, string key, Action<T> apply, T defaultValue)
        {
            if (state.TryGetValue(key, out T value))
            {
                apply(value);
                return true;
            }

            apply(defaultValue);
            return false;
        }
    }
}

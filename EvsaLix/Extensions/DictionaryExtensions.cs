using System;
using System.Collections.Generic;
using System.Linq;

namespace EvsaLix.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns the value of the key, adding the one the factory makes when the key is missing.
        /// </summary>
        public static TValue GetOrAddValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> valueFactory)
        {
            if (!dictionary.TryGetValue(key, out var value))
            {
                value = valueFactory();
                dictionary.Add(key, value);
            }

            return value;
        }

        /// <summary>
        /// Sets the value of the key, adding the key when it is missing.
        /// </summary>
        public static void SetOrAddValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>
        /// Runs the action on each key of a copy of the keys, so the action may change the dictionary.
        /// </summary>
        public static void ForEachKey<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Action<TKey> action)
        {
            foreach (var key in dictionary.Keys.ToList())
            {
                action(key);
            }
        }

        /// <summary>
        /// Runs the action on each value of a copy of the values, so the action may change the dictionary.
        /// </summary>
        public static void ForEachValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Action<TValue> action)
        {
            foreach (var value in dictionary.Values.ToList())
            {
                action(value);
            }
        }
    }
}

using System;
using System.Globalization;
using EvsaLix.Configuration;

namespace Fenreria.UI.Client.Controllers
{
    public static class PersistentStateDictionaryExtensions
    {
        /// <summary>
        /// The setting under the key as T: the value itself when it is a T, an enum member from its
        /// name or number, else the value converted; default(T) when the key is missing.
        /// </summary>
        public static T GetValue<T>(this IPersistentStateDictionary settings, string key)
        {
            if (settings.TryGetValue(key, out T value))
                return value;

            var stored = settings.ContainsKey(key) ? settings[key] : null;
            if (stored == null)
                return default(T);

            if (typeof(T).IsEnum)
                return (T)(stored is string name ? Enum.Parse(typeof(T), name) : Enum.ToObject(typeof(T), stored));

            return (T)Convert.ChangeType(stored, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}

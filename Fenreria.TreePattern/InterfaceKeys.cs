using System;

namespace Fenreria.TreePattern
{
    /// <summary>
    /// Reads trunk keys "Name" or "Name.rest" whose Name is a member of a key enum. Callers spell
    /// one key several ways (members that share a value), so a trunk stores and looks up each key
    /// in one spelling: the name ToString gives for the member's value.
    /// </summary>
    public static class InterfaceKeys
    {
        /// <summary>
        /// False when the key's first segment names no member of TKeys.
        /// </summary>
        public static bool TryParse<TKeys>(string key, out TKeys member, out string rest) where TKeys : struct, Enum
        {
            member = default(TKeys);
            rest = null;
            if (key == null)
                return false;

            var dot = key.IndexOf('.');
            var name = dot < 0 ? key : key.Substring(0, dot);
            if (!Enum.IsDefined(typeof(TKeys), name))
                return false;

            member = (TKeys)Enum.Parse(typeof(TKeys), name);
            rest = dot < 0 ? null : key.Substring(dot + 1);
            return true;
        }

        /// <summary>
        /// The key in the one spelling of its member; a key that names no member unchanged.
        /// </summary>
        public static string Canonical<TKeys>(string key) where TKeys : struct, Enum
        {
            return TryParse(key, out TKeys member, out var rest) ? (rest == null ? member.ToString() : member + "." + rest) : key;
        }

        /// <summary>
        /// Whether the key is (any spelling of) the member, with no further segment.
        /// </summary>
        public static bool Names<TKeys>(string key, TKeys member) where TKeys : struct, Enum
        {
            return TryParse(key, out TKeys parsed, out var rest) && rest == null && parsed.Equals(member);
        }
    }
}

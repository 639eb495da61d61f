using System;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.ResultEngine
{
    /// <summary>
    /// Reads an engine key "Name" or "Name.rest" whose Name is any spelling of a
    /// <see cref="ResultEngineInterfaces"/> member.
    /// </summary>
    internal static class ResultEngineKeys
    {
        public static bool TrySplit(string key, out ResultEngineInterfaces id, out string rest)
        {
            id = 0;
            rest = null;
            if (key == null)
                return false;

            var dot = key.IndexOf('.');
            var name = dot < 0 ? key : key.Substring(0, dot);
            if (!Enum.IsDefined(typeof(ResultEngineInterfaces), name))
                return false;

            id = (ResultEngineInterfaces)Enum.Parse(typeof(ResultEngineInterfaces), name);
            rest = dot < 0 ? null : key.Substring(dot + 1);
            return true;
        }

        /// <summary>
        /// The key in the one spelling the engine stores it under.
        /// </summary>
        public static string Canonical(string key)
        {
            return TrySplit(key, out var id, out var rest) ? (rest == null ? id.ToString() : id + "." + rest) : key;
        }
    }
}

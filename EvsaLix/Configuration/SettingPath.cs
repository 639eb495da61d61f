/*
 * Holds a setting path as an array of parts that is copied on creation and by Combine and never
 * changed, so paths compare by content.
 */
using System;
using System.Linq;

namespace EvsaLix.Configuration
{
    /// <summary>
    /// The path of a setting, as its parts; equal when the parts are.
    /// </summary>
    public sealed class SettingPath : IEquatable<SettingPath>
    {
        private readonly string[] _parts;

        private SettingPath(string[] parts) => _parts = parts;

        public static SettingPath Create(params string[] parts) => new SettingPath(parts.ToArray());

        public SettingPath Combine(string part) => new SettingPath(_parts.Concat(new[] { part }).ToArray());

        public bool Equals(SettingPath other) => other is not null && _parts.SequenceEqual(other._parts);

        public override bool Equals(object obj) => Equals(obj as SettingPath);

        /// <summary>
        /// Hashes the joined text, so paths whose parts differ but join alike, such as "a/b"
        /// against "a" and "b", share a hash yet are not equal.
        /// </summary>
        public override int GetHashCode() => ToString().GetHashCode();

        public override string ToString() => string.Join("/", _parts);
    }
}

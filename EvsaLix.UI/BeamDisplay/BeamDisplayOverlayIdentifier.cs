/*
 * Wraps an overlay name so that overlays can be looked up and compared by name. Equals, both
 * operators and GetHashCode all use ordinal comparison, so equal identifiers always hash alike.
 */
using System;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// The name an overlay is known by on a display; a string converts to it. Names compare
    /// ordinally.
    /// </summary>
    public readonly struct BeamDisplayOverlayIdentifier : IEquatable<BeamDisplayOverlayIdentifier>
    {
        private readonly string _name;

        public BeamDisplayOverlayIdentifier(string name)
        {
            _name = name ?? throw new ArgumentNullException(nameof(name));
        }

        /// <summary>
        /// Lets a plain string be passed wherever an identifier is expected. A null string throws
        /// ArgumentNullException from the constructor.
        /// </summary>
        public static implicit operator BeamDisplayOverlayIdentifier(string name)
        {
            return new BeamDisplayOverlayIdentifier(name);
        }

        public static bool operator ==(BeamDisplayOverlayIdentifier left, BeamDisplayOverlayIdentifier right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(BeamDisplayOverlayIdentifier left, BeamDisplayOverlayIdentifier right)
        {
            return !left.Equals(right);
        }

        public bool Equals(BeamDisplayOverlayIdentifier other)
        {
            return string.Equals(_name, other._name, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is BeamDisplayOverlayIdentifier other && Equals(other);
        }

        public override int GetHashCode()
        {
            // A default struct skips the constructor's null check and holds a null name. It hashes
            // to 0, and because string.Equals treats two nulls as equal, it equals any other
            // default identifier.
            return _name is null ? 0 : StringComparer.Ordinal.GetHashCode(_name);
        }

        public override string ToString()
        {
            return _name ?? string.Empty;
        }
    }
}

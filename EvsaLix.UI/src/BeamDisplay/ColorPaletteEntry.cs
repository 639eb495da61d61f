/*
 * Holds one opaque palette colour in two precomputed forms, a packed 32-bit ARGB int and a WPF
 * Color, so code that reads many pixels does not rebuild them each time. Equality and hashing look
 * only at the three channels, from which every other property is derived.
 */
using System;
using System.Windows.Media;

namespace EvsaLix.UI.BeamDisplay
{
    public readonly struct ColorPaletteEntry : IEquatable<ColorPaletteEntry>
    {
        /// <summary>
        /// Alpha byte 0xFF in the top eight bits; unchecked lets the unsigned literal become a
        /// negative int constant.
        /// </summary>
        private const int FULL_ALPHA = unchecked((int) 0xff000000);

        public bool Equals(ColorPaletteEntry other)
        {
            return Red == other.Red && Green == other.Green && Blue == other.Blue;
        }

        public override bool Equals(object obj)
        {
            return obj is ColorPaletteEntry other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Red, Green, Blue);
        }

        public static bool operator ==(ColorPaletteEntry left, ColorPaletteEntry right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ColorPaletteEntry left, ColorPaletteEntry right)
        {
            return !left.Equals(right);
        }

        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public int FullAlphaCombined { get; }

        public Color Color { get; }

        public ColorPaletteEntry(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;

            // Example: (0x12, 0x34, 0x56) packs to 0xFF123456. Each byte widens to int before
            // shifting, so no bits are lost.
            FullAlphaCombined = FULL_ALPHA | (Red << 16) | (Green << 8) | Blue;

            Color = Color.FromRgb(red, green, blue);
        }
    }
}

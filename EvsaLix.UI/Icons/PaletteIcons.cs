/*
 * Holds one IconDescriptor per colour palette, pairing the palette's key with the name of the
 * style resource that draws it. The fields are set once during static initialisation and are
 * shared by every user.
 */
namespace EvsaLix.UI.Icons
{
    /// <summary>
    /// The icons of the colour palettes; each style name is the key followed by "IconStyle".
    /// </summary>
    public static class PaletteIcons
    {
        /// <summary>
        /// Each key comes from nameof, so renaming a field changes its key, while its style name
        /// string stays as written.
        /// </summary>
        public static readonly IconDescriptor RainbowPalette = new(
            nameof(RainbowPalette),
            "RainbowPaletteIconStyle");

        public static readonly IconDescriptor GrayScale8Palette = new(
            nameof(GrayScale8Palette),
            "GrayScale8PaletteIconStyle");

        public static readonly IconDescriptor GrayScale64Palette = new(
            nameof(GrayScale64Palette),
            "GrayScale64PaletteIconStyle");

        public static readonly IconDescriptor GreenScale128Palette = new(
            nameof(GreenScale128Palette),
            "GreenScale128PaletteIconStyle");

        public static readonly IconDescriptor FirePalette = new(
            nameof(FirePalette),
            "FirePaletteIconStyle");

        public static readonly IconDescriptor IcePalette = new(
            nameof(IcePalette),
            "IcePaletteIconStyle");
    }
}

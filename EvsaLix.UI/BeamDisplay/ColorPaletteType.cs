namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// The colour palettes a display can be set to. The *Palette names are the ones the palette
    /// icons are chosen by.
    /// </summary>
    public enum ColorPaletteType
    {
        Far,
        GrayScale,
        GreyScale,
        GreenScale,
        Fire,
        Ice,
        Rainbow,
        AutoRemoved,
        Viridis,
        Bright,
        Water,
        PaintedCopper,
        Solid,
        AutoSolid,
        PositionalStabilityRainbow,
        RainbowPalette,
        GrayScalePalette_8_ColorBins,
        GrayScalePalette_64_ColorBins,
        GreenScalePalette_128_ColorBins,
        FirePalette,
        IcePalette,
    }
}

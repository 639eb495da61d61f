using System;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// The beam display settings shared by the displays: the chosen colour palette.
    /// </summary>
    public interface IBeamDisplaySettings
    {
        ColorPaletteType ColorPaletteType { get; }

        /// <summary>
        /// Emits later changes only.
        /// </summary>
        IObservable<ColorPaletteType> ColorPaletteTypeChange { get; }

        void ChangeColorPalette(ColorPaletteType palette);
    }
}

using System;
using System.Windows;

namespace EvsaLix.UI.BeamDisplay
{
    public sealed partial class TwoDimensionalBeamDisplay
    {
        /// <summary>
        /// Sets HoverEntry to the colour under the mouse on the colour bar, with the intensity at
        /// which that colour begins. The bar draws the last palette entry at the top and the first
        /// at the bottom, one equal slice each. Without a palette or a laid-out bar there is no
        /// entry.
        /// </summary>
        private void CreateHoverEntryValue(Point position)
        {
            ColorPalette palette;
            lock (_beamImageLock)
            {
                palette = _palette;
            }

            var barHeight = _colorBarBorder?.ActualHeight ?? 0;
            if (palette is null || palette.ColorsCount == 0 || barHeight <= 0)
            {
                HoverEntry = null;
                return;
            }

            var slice = (int)(position.Y / barHeight * palette.ColorsCount);
            var index = palette.ColorsCount - 1 - Math.Min(Math.Max(slice, 0), palette.ColorsCount - 1);
            var color = palette.GetColors()[index].Color;
            var value = ColorBarHelper.GetStringifiedValue(palette.GetIntensityForColorIndex(index),
                                                           _currentDisplay?.IntensityTranslator);

            HoverEntry = new ColorBarEntry(color, value);
        }
    }
}

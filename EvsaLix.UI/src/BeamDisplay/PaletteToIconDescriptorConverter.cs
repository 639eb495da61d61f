/*
 * One-way WPF converter that maps a ColorPaletteType to the IconDescriptor shown for that palette.
 * It is also a markup extension, so XAML can create it inline without a resource entry.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace EvsaLix.UI.BeamDisplay
{
    public class PaletteToIconDescriptorConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, or a value of any other type, yields null, and the binding target then shows
            // no icon.
            if (!(value is ColorPaletteType type))
            {
                return null;
            }

            IconDescriptor icon = null;

            // Enum values without a case leave icon null, so each new palette type needs its own
            // case here.
            switch (type)
            {
                case ColorPaletteType.RainbowPalette:
                    icon = Icons.PaletteIcons.RainbowPalette;
                    break;
                case ColorPaletteType.GrayScalePalette_8_ColorBins:
                    icon = Icons.PaletteIcons.GrayScale8Palette;
                    break;
                case ColorPaletteType.GrayScalePalette_64_ColorBins:
                    icon = Icons.PaletteIcons.GrayScale64Palette;
                    break;
                case ColorPaletteType.GreenScalePalette_128_ColorBins:
                    icon = Icons.PaletteIcons.GreenScale128Palette;
                    break;
                case ColorPaletteType.FirePalette:
                    icon = Icons.PaletteIcons.FirePalette;
                    break;
                case ColorPaletteType.IcePalette:
                    icon = Icons.PaletteIcons.IcePalette;
                    break;
            }

            return icon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Always throws, so bindings that use this converter must not be TwoWay or
            // OneWayToSource.
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning itself lets XAML name the converter directly as a markup extension in a
            // Converter setting. Each such use makes a new instance.
            return this;
        }
    }
}

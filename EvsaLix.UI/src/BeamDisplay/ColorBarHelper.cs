/*
 * Builds color-bar images and labels from a ColorPalette. BuildGradientColorBar draws the palette
 * as a stack of one-unit lines, one line per colour, and caches each drawing in a MemoryCache
 * keyed by palette type and colour count with a three-second sliding expiry. BuildTextColorBar
 * picks evenly spaced palette entries and labels each one through GetStringifiedValue, which
 * formats an intensity with a translator's format and units, or as raw counts when there is no
 * translator.
 */
using System;
using System.Globalization;
using System.Runtime.Caching;
using System.Windows.Media;
using EvsaLix.Results.Translation;

namespace EvsaLix.UI.BeamDisplay
{
    public class ColorBarEntry
    {
        public ColorBarEntry(Color color, string value)
        {
            Color = color;
            Value = value;
        }

        public Color Color { get; }

        public string Value { get; }
    }

    public sealed class ColorBarHelper : IDisposable
    {
        private readonly MemoryCache _cache;
        private readonly CacheItemPolicy _cachePolicy;

        public ColorBarHelper()
        {
            _cachePolicy = new CacheItemPolicy
            {
                SlidingExpiration = TimeSpan.FromSeconds(3)
            };
            _cache = new MemoryCache("ColorBarCache");
        }

        public void Dispose()
        {
            _cache.Dispose();
        }

        public DrawingImage BuildGradientColorBar(ColorPalette palette)
        {
            // Type and count are concatenated, so two palettes with the same type and the same
            // count share one cached image.
            var cacheKey = $"{palette.Type}{palette.ColorsCount}";

            if (_cache.Get(cacheKey) is DrawingImage retVal)
            {
                return retVal;
            }

            var drawingGroup = new DrawingGroup();
            var painterPalette = palette.GetColors();
            // i numbers the rows from the top while ri walks the palette backwards, so the last
            // colour is drawn at the top; with three colours, rows 0, 1 and 2 get indices 2, 1 and
            // 0.
            for (int i = 1, ri = palette.ColorsCount - 1; i <= palette.ColorsCount; ++i, --ri)
            {
                var pp = painterPalette[ri];
                var brush = new SolidColorBrush(pp.Color);
                var geometry = Geometry.Parse($"M 0,{i - 1} 16,{i - 1}");
                var gd = new GeometryDrawing(brush, new Pen(brush, 1), geometry);
                drawingGroup.Children.Add(gd);
            }

            retVal = new DrawingImage(drawingGroup);
            // Frozen so the cached instance can be shared, including across threads.
            retVal.Freeze();
            _cache.Add(cacheKey, retVal, _cachePolicy);

            return retVal;
        }

        /// <summary>
        /// At most maxEntries colours of the palette, spread evenly from its last entry (top) to its
        /// first (bottom), each with the intensity at which it begins. A palette with fewer entries
        /// gives all of them; no palette gives none.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<ColorBarEntry> BuildTextColorBar(ColorPalette palette, int maxEntries, IResultValueTranslator translator)
        {
            var entries = new System.Collections.Generic.List<ColorBarEntry>();
            if (palette == null || palette.ColorsCount == 0 || maxEntries <= 0)
            {
                return entries;
            }

            var colors = palette.GetColors();
            // Never more labels than colours, so no index is used twice by the spacing below.
            var count = Math.Min(maxEntries, palette.ColorsCount);
            for (var i = 0; i < count; i++)
            {
                // With 16 entries over 130 colours the indices run 129, 120, 112, ... 0.
                var index = count == 1
                    ? palette.ColorsCount - 1
                    : (int)Math.Round((double)(palette.ColorsCount - 1) * (count - 1 - i) / (count - 1));
                entries.Add(new ColorBarEntry(colors[index].Color,
                                              GetStringifiedValue(palette.GetIntensityForColorIndex(index), translator)));
            }

            return entries;
        }

        public static string GetStringifiedValue(int value, IResultValueTranslator translator)
        {
            if (translator == null)
            {
                // With no translator the raw integer is shown with the counts symbol; F0 on an int
                // adds no decimals.
                return $"{value:F0} {Results.Properties.Resources.CountsSymbol}";
            }
            {
                var normalized = translator.Translate(value);
                return $"{normalized.ToString(translator.DefaultFormat, CultureInfo.CurrentCulture)} {translator.Units}";
            }
        }
    }
}

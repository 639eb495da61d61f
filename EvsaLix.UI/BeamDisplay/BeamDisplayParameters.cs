using System;
using System.Windows;
using EvsaLix.Results.Translation;
using EvsaLix.UI.Adapters;

namespace EvsaLix.UI.BeamDisplay
{
    /// <summary>
    /// What a two-dimensional beam display draws for one frame: the pixel values, the value range
    /// the colour palette is spread over and the translator for the colour bar's values.
    /// </summary>
    public class BeamDisplayParameters
    {
        private readonly IBeamDisplayAdapter _adapter;
        private readonly int[] _data;
        private readonly int _height;
        private readonly int _width;

        public BeamDisplayParameters(int[] data, int width, int height, DateTime? timeStamp, IBeamDisplayAdapter adapter)
        {
            _data = data;
            _width = width;
            _height = height;
            _adapter = adapter;
            TimeStamp = timeStamp;
        }

        /// <summary>
        /// Parameters that draw nothing. A new instance each time, so a caller may set its values
        /// without changing anyone else's.
        /// </summary>
        public static BeamDisplayParameters Empty => new BeamDisplayParameters(null, 0, 0, null, null);

        /// <summary>
        /// No data or no area: the display hides the image.
        /// </summary>
        public bool IsEmpty => _data is null || _width <= 0 || _height <= 0;

        /// <summary>
        /// The part of the data that is drawn, in pixels; the whole frame.
        /// </summary>
        public Rect DataRegion => new Rect(0, 0, _width, _height);

        /// <summary>
        /// The row length of the data.
        /// </summary>
        public int FullWidth => _width;

        public DateTime? TimeStamp { get; }

        public int? MinValue { get; set; }

        public int? MaxValue { get; set; }

        /// <summary>
        /// The subtraction offset contained in the pixel values.
        /// </summary>
        public int? Offset { get; set; }

        /// <summary>
        /// The data already hold packed colours, so no palette is applied.
        /// </summary>
        public bool SkipColorPaletteFill { get; set; }

        /// <summary>
        /// The adapter's intensity translator, or null without an adapter.
        /// </summary>
        public IResultValueTranslator IntensityTranslator => _adapter?.Translator;

        public int[] GetData()
        {
            return _data;
        }
    }
}

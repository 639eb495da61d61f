using System.Windows;

namespace EvsaLix.UI.Adapters
{
    /// <summary>
    /// The reading at one point of the beam display: the point in frame and in calibrated
    /// coordinates, the raw pixel value and the value translated to the intensity units.
    /// </summary>
    public class PositionalIntensity
    {
        /// <summary>
        /// No reading: no point, no values, no units.
        /// </summary>
        public static readonly PositionalIntensity Empty =
            new PositionalIntensity(new Point(), new Point(), null, null, null, null);

        public PositionalIntensity(Point position,
            Point translatedPosition,
            string positionUnits,
            int? intensity,
            double? translatedIntensity,
            string intensityUnits)
        {
            Position = position;
            TranslatedPosition = translatedPosition;
            PositionUnits = positionUnits;
            Intensity = intensity;
            TranslatedIntensity = translatedIntensity;
            IntensityUnits = intensityUnits;
        }

        public Point Position { get; }

        public Point TranslatedPosition { get; }

        public string PositionUnits { get; }

        public int? Intensity { get; }

        public double? TranslatedIntensity { get; }

        public string IntensityUnits { get; }
    }
}

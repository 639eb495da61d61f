namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// Translates Y positions on the frame.
    /// </summary>
    public interface IYCoordTranslator : IResultValueTranslator
    {
        /// <summary>
        /// A position given in the units and frame setup it was recorded with, back in base units.
        /// </summary>
        double TranslateToBase(double value, double originCenterY, LengthUnits units, double pixelPitch, double opticalScale);
    }
}

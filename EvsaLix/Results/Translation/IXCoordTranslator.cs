namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// Translates X positions on the frame.
    /// </summary>
    public interface IXCoordTranslator : IResultValueTranslator
    {
        /// <summary>
        /// A position given in the units and frame setup it was recorded with, back in base units.
        /// </summary>
        double TranslateToBase(double value, double originCenterX, LengthUnits units, double pixelPitch, double opticalScale);
    }
}

using EvsaLix.Results;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// Results of the positional stability: the beam centroid's positions over the frames since
    /// the last reset (ProgrammableCalculationNames.PositionalStability), in pixels.
    /// </summary>
    public static class PositionalStabilityResultNames
    {
        /// <summary>
        /// A frame of the camera's size counting, per pixel, the frames whose centroid fell in it (object value, an IFrame).
        /// </summary>
        public static readonly ResultIdentifier PositionalStabilityFrame = new ResultIdentifier("positionalStabilityFrame");

        /// <summary>
        /// The highest count in <see cref="PositionalStabilityFrame"/>.
        /// </summary>
        public static readonly ResultIdentifier PositionalStabilityPeak = new ResultIdentifier("positionalStabilityPeak");

        /// <summary>
        /// The angle of the centroids' major axis, in radians.
        /// </summary>
        public static readonly ResultIdentifier PositionalStabilityOrientation = new ResultIdentifier("positionalStabilityOrientation");

        /// <summary>
        /// The centroids' spread, 2√2 (σx² + σy²)^½.
        /// </summary>
        public static readonly ResultIdentifier PositionalStabilityD4Sigma = new ResultIdentifier("positionalStabilityD4Sigma");

        /// <summary>
        /// Four standard deviations of the centroids' X.
        /// </summary>
        public static readonly ResultIdentifier PositionalStabilityD4SigmaX = new ResultIdentifier("positionalStabilityD4SigmaX");

        public static readonly ResultIdentifier PositionalStabilityD4SigmaY = new ResultIdentifier("positionalStabilityD4SigmaY");

        /// <summary>
        /// The last centroid's X.
        /// </summary>
        public static readonly ResultIdentifier PositionalStabilityCentroidX = new ResultIdentifier("positionalStabilityCentroidX");

        public static readonly ResultIdentifier PositionalStabilityCentroidY = new ResultIdentifier("positionalStabilityCentroidY");

        /// <summary>
        /// The mean of the centroids' X.
        /// </summary>
        public static readonly ResultIdentifier PositionalStabilityCentroidMeanX = new ResultIdentifier("positionalStabilityCentroidMeanX");

        public static readonly ResultIdentifier PositionalStabilityCentroidMeanY = new ResultIdentifier("positionalStabilityCentroidMeanY");

        /// <summary>
        /// The mean as shown, by which the coordinate translators are asked for.
        /// </summary>
        public static readonly ResultIdentifier PositionalStabilityCentroidMeanXDisplayed = new ResultIdentifier("positionalStabilityCentroidMeanX.Displayed");

        public static readonly ResultIdentifier PositionalStabilityCentroidMeanYDisplayed = new ResultIdentifier("positionalStabilityCentroidMeanY.Displayed");
    }
}

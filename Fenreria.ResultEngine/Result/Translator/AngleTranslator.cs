/*
 * Converts angles from the engine's radians to degrees and back, shown with one decimal.
 */
using System;
using EvsaLix.Results.Translation;

namespace Fenreria.Result.Translator
{
    /// <summary>
    /// Angles: the engine's radians in degrees.
    /// </summary>
    public class AngleTranslator : MarshalByRefObject, ITranslateResults, IAngleTranslator
    {
        public string Units => "°";

        public string DefaultFormat => "F1";

        /// <summary>
        /// π/2 radians gives 90 degrees.
        /// </summary>
        public double Translate(double value) => value * 180 / Math.PI;

        public double TranslateToBase(double value) => value * Math.PI / 180;
    }
}

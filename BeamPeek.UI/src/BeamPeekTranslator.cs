/*
 * Passes result values through unchanged in both directions, so results stay on their base scale
 * and carry only the supplied units label and display format.
 */
using EvsaLix.Results.Translation;

namespace BeamPeek.UI
{
    class BeamPeekTranslator: IResultValueTranslator
    {
        public BeamPeekTranslator(string units, string format)
        {
            this.Units = units;
            this.DefaultFormat = format;
        }

        public string DefaultFormat { get; }

        public string Units { get; }

        public double Translate(double value) { return value; }

        public double TranslateToBase(double value) { return value; }

    }
}

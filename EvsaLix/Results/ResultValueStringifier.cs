using System.Globalization;
using EvsaLix.Results.Translation;

namespace EvsaLix.Results
{
    /// <summary>
    /// Turns result values into display text; a missing (null) value reads "---".
    /// </summary>
    public static class ResultValueStringifier
    {
        private const string MissingValue = "---";

        /// <summary>
        /// The value in the translator's units (base units when there is no translator), in the
        /// given .NET number format (general when null).
        /// </summary>
        public static string Stringify(NumericResultValue value, IResultValueTranslator translator, string format)
        {
            if (value == null)
            {
                return MissingValue;
            }

            var number = translator != null ? translator.Translate(value.Value) : value.Value;
            return number.ToString(format, CultureInfo.CurrentCulture);
        }

        public static string Stringify(StringResultValue value) => value == null ? MissingValue : value.Value;

        public static string Stringify(IResultValue value) => value == null ? MissingValue : value.ToString();

        public static string Stringify(this DateTimeResultValue value) => value == null ? MissingValue : value.ToString();
    }
}

namespace EvsaLix.Results.Translation
{
    /// <summary>
    /// Converts a result's values from base units to the units the user chose, and back.
    /// </summary>
    public interface IResultValueTranslator
    {
        /// <summary>
        /// The units translated values are in, as shown (e.g. "mm").
        /// </summary>
        string Units { get; }

        /// <summary>
        /// The .NET number format translated values are shown in.
        /// </summary>
        string DefaultFormat { get; }

        double Translate(double value);

        double TranslateToBase(double value);
    }
}

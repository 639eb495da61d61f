using EvsaLix.Results.Translation;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Interfaces.ResultEngine
{
    /// <summary>
    /// A result of the result engine as shown: its value in the units its translator gives, the
    /// format it is shown with and its display name. Its changes go to the callbacks
    /// (<see cref="ITranslatedResultChange"/>); EventRefresh sends the current state.
    /// </summary>
    public interface ITranslatedResult : ISupportServerChange
    {
        IResult Result { get; }

        /// <summary>
        /// The .NET number format the value is shown with; the translator's default at first.
        /// </summary>
        string Format { get; set; }

        string DisplayName { get; }

        /// <summary>
        /// Null for a result whose values are shown as they are.
        /// </summary>
        IResultValueTranslator Translator { get; }
    }

    /// <summary>
    /// The change callback of an <see cref="ITranslatedResult"/>.
    /// </summary>
    public interface ITranslatedResultChange : IServerChange
    {
        void ResultChange(double? value);

        void OResultChange(object value);

        void DateTimeResultChange(System.DateTime? value);

        void UnitsChange(string units);

        void PassedChange(EvsaLix.Results.PassFail passed);

        void IsoChange(bool iso, string isoReference);

        void FormatChange(string format);

        void DisplayNameChange(string displayName);

        /// <summary>
        /// The sender is the new translator.
        /// </summary>
        void TranslatorChange(object sender);
    }

    /// <summary>
    /// Told when a translator's state (its units) changed; the sender is the translator.
    /// </summary>
    public interface ITranslatorStateChange : IServerChange
    {
        void StateChange(object sender);
    }
}

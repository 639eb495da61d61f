/*
 * Wraps an engine result so that its listeners see the numeric value converted by a translator.
 * The constructor registers this object with the result and, when the translator supports server
 * change, with the translator too. Result changes then arrive through the IResultChange members,
 * and unit changes arrive through StateChange. Each one is forwarded to the
 * ITranslatedResultChange callbacks, and EventRefresh gives a single callback the whole current
 * state.
 */
using System;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.Translator
{
    /// <summary>
    /// A result of the engine as shown: each change of the result, and each change of its
    /// translator's units, goes to the callbacks with the value translated.
    /// </summary>
    public class TranslatedResult : MarshalByRefObject, ITranslatedResult, IResultChange, ITranslatorStateChange
    {
        private readonly ServerChangeCollection<ITranslatedResultChange> _callbacks;
        private string _format;

        public TranslatedResult(IResult result, IResultValueTranslator translator, string displayName)
        {
            Result = result;
            Translator = translator;
            DisplayName = displayName;
            _callbacks = new ServerChangeCollection<ITranslatedResultChange>(result.Name);
            // From here on the result calls the IResultChange members below.
            result.AddCallback(this);
            (translator as ISupportServerChange)?.AddCallback(this);
        }

        public IResult Result { get; }

        public IResultValueTranslator Translator { get; }

        public string DisplayName { get; }

        /// <summary>
        /// The translator's default (in its current units) until one is set.
        /// </summary>
        public string Format
        {
            // A set format wins over unit changes, and setting null restores the translator's
            // default. For example, a UnitTranslator in micrometres gives "F1".
            get => _format ?? Translator?.DefaultFormat;
            set
            {
                _format = value;
                // This sends the value as set, so setting null sends null even though the getter
                // then returns the default.
                _callbacks.CallAll(c => c.FormatChange(value));
            }
        }

        private string Units => Translator?.Units ?? string.Empty;

        /// <summary>
        /// A null value, or a missing translator, passes the value through unchanged. For example,
        /// a LengthTranslator set to millimetres turns 250 (micrometres) into 250 * 1e-6 / 1e-3 =
        /// 0.25.
        /// </summary>
        private double? Translate(double? value) => value == null || Translator == null ? value : Translator.Translate(value.Value);

        /// <summary>
        /// A callback of any other type is passed on as null by the cast.
        /// </summary>
        public bool AddCallback(IServerChange callback) => _callbacks.AddCallback(callback as ITranslatedResultChange);

        public bool RemoveCallback(IServerChange callback) => _callbacks.RemoveCallback(callback as ITranslatedResultChange);

        /// <summary>
        /// Sends the display name, translator, format, units, value, object value, date, ISO and
        /// pass/fail state.
        /// </summary>
        public void EventRefresh(IServerChange callback)
        {
            // Callbacks that are not ITranslatedResultChange get nothing.
            if (!(callback is ITranslatedResultChange change))
                return;

            change.DisplayNameChange(DisplayName);
            if (Translator != null)
                change.TranslatorChange(Translator);
            change.FormatChange(Format);
            change.UnitsChange(Units);
            change.ResultChange(Translate(Result.Value));
            change.OResultChange(Result.OValue);
            // If OValue is not a DateTime, the cast sends null.
            if (Result.ResultType == ResultType.DateTime)
                change.DateTimeResultChange(Result.OValue as DateTime?);
            change.IsoChange(Result.ISO, Result.ISOReference);
            change.PassedChange(Result.Passed);
        }

        void IResultChange.ResultChange(double? value)
        {
            // The value is translated once, so every callback gets the same number.
            var translated = Translate(value);
            _callbacks.CallAll(c => c.ResultChange(translated));
        }

        void IResultChange.OResultChange(object value)
        {
            _callbacks.CallAll(c => c.OResultChange(value));
            if (Result.ResultType == ResultType.DateTime)
                _callbacks.CallAll(c => c.DateTimeResultChange(value as DateTime?));
        }

        /// <summary>
        /// The sender is ignored, and the ISO values are read fresh from Result.
        /// </summary>
        void IResultChange.IsoChange(object sender) => _callbacks.CallAll(c => c.IsoChange(Result.ISO, Result.ISOReference));

        void IResultChange.PassedChange(object sender) => _callbacks.CallAll(c => c.PassedChange(Result.Passed));

        /// <summary>
        /// New units: the units, the value in them and the format.
        /// </summary>
        void ITranslatorStateChange.StateChange(object sender)
        {
            // The units are sent before the value, and Format only follows the new units while no
            // format has been set.
            var translated = Translate(Result.Value);
            _callbacks.CallAll(c =>
            {
                c.UnitsChange(Units);
                c.ResultChange(translated);
                c.FormatChange(Format);
            });
        }
    }
}

/*
 * Adds translation to a result listener: the current value translator, a changeable format and a
 * date-time reading of the value, each with a change observable.
 */
using System;
using EvsaLix.Results.Translation;

namespace EvsaLix.UI.Results
{
    public interface ITranslatedResultListener : IResultListener
    {
        IResultValueTranslator Translator{ get; }
        IObservable<IResultValueTranslator> TranslatorChange { get; }

        void ChangeFormat(string format);
        string Format{ get; }
        IObservable<string> FormatChange { get; }
        DateTime? DateTimeValue { get; }
        IObservable<DateTime?> DateTimeValueChange { get; }
    }
}

/*
 * Stands in as a result listener that has no result: every value is null, empty or a fixed
 * default, and every change stream completes without emitting. The only state is the enabled flag,
 * which Enable and Disable toggle, and the disposed flag, which Dispose sets once before raising
 * Disposed.
 */
using System;
using System.Reactive.Linq;
using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI.Results;

#nullable enable

namespace EvsaLix.UI.Results
{
    public sealed class NullResultListener : ITranslatedResultListener
    {
        #region ITranslatedResultListener Members
        public string? OverrideFormat { get; set; } = null;

        public DateTime? DateTimeValue { get; } = null;
        /// <summary>
        /// Observable.Empty completes at once with no items, so subscribers to these change streams
        /// get completion and no values.
        /// </summary>
        public IObservable<DateTime?> DateTimeValueChange { get; } = Observable.Empty<DateTime?>();

        public string Format { get; } = String.Empty;
        public IObservable<string> FormatChange { get; } = Observable.Empty<string>();

        public IResultValueTranslator? Translator { get; } = null;
        public IObservable<IResultValueTranslator?> TranslatorChange { get; } = Observable.Empty<IResultValueTranslator?>();

        public void Dispose()
        {
            // A second Dispose call returns here, so Disposed is raised at most once.
            if (IsDisposed)
            {
                return;
            }

            IsDisposed = true;

            // IsDisposed is set before the event fires, so handlers that check it already see
            // true.
            Disposed?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region IResultValueListener Members
        public object? OValue { get; } = null;
        public IObservable<object?> OValueChange { get; } = Observable.Empty<object?>();

        public bool IsEnabled { get; private set; } = false;
        /// <summary>
        /// The argument to Observable.Empty only fixes the element type. The stream still completes
        /// without emitting false, and it does not report Enable or Disable calls either.
        /// </summary>
        public IObservable<bool> IsEnabledChange { get; } = Observable.Empty<bool>(false);

        public PassFail PassFail { get; } = PassFail.None;
        public IObservable<PassFail> PassFailChange { get; } = Observable.Empty<PassFail>(PassFail.None);

        public string? FailureMessage { get; } = null;

        public double? Value { get; } = null;
        public IObservable<double?> ValueChange { get; } = Observable.Empty<double?>();

        #endregion

        #region IResultListener Members
        public ResultValueIdentifier? Identifier { get; } = null;

        public void Disable() => IsEnabled = false;

        public void Enable() => IsEnabled = true;

        public string DisplayName { get; } = String.Empty;

        public bool IsIso { get; } = false;
        public IObservable<Tuple<bool, string?>> IsoChange { get; } = Observable.Empty<Tuple<bool, string?>>(Tuple.Create(false, (string?) null));

        public string? IsoReference { get; } = null;

        public string? Name { get; } = null;
        public IObservable<string> DisplayNameChange { get; } = Observable.Empty<string>();

        public string Units { get; } = String.Empty;
        public IObservable<string> UnitsChange { get; } = Observable.Empty<string>();

        public string? ApertureName { get; } = null;

        /// <summary>
        /// Returns an empty string whatever format is passed to ChangeFormat, since ChangeFormat
        /// stores nothing.
        /// </summary>
        public string GetFormattedValue() => String.Empty;
        public void ChangeFormat(String format)
        {
        }

        #endregion

        #region INotifyDisposed Members
        public bool IsDisposed { get; private set; } = false;

        public event EventHandler? Disposed;

        #endregion
        public bool IncludeParitionInDisplayName { get; set; } = false;
        public NullResultListener()

        {

        }

    }
}

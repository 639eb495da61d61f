/*
 * A test double for a translated result listener, whose value, format and enabled flag the test
 * sets, plus a polling helper for work that finishes on other threads. The value sits in a
 * BehaviorSubject, so ValueChange replays the current value to each new subscriber and then pushes
 * every assignment. Format changes go through a plain Subject, so subscribers see only changes
 * made after they subscribe. Every other change stream is Observable.Never, and the remaining
 * members return fixed values. Eventually.True polls a condition for about two seconds and then
 * asserts it.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI.Results;

namespace EvsaLix.UI.Tests
{
    /// <summary>A result listener whose value, units and enabled state the test sets; it formats with the format it is given.</summary>
    internal sealed class TestListener : ITranslatedResultListener
    {
        /// <summary>
        /// Starts at null; the constructor then pushes its own value, so anyone subscribing after
        /// construction first sees that value.
        /// </summary>
        private readonly BehaviorSubject<double?> _value = new BehaviorSubject<double?>(null);
        /// <summary>
        /// No replay: the initial null Format is never pushed, and only ChangeFormat calls emit.
        /// </summary>
        private readonly Subject<string> _format = new Subject<string>();

        public TestListener(ResultValueIdentifier identifier, double? value = null) { Identifier = identifier; _value.OnNext(value); }

        public ResultValueIdentifier Identifier { get; }
        /// <summary>
        /// The setter pushes even when the value is unchanged, so every assignment produces one
        /// notification on ValueChange.
        /// </summary>
        public double? Value { get => _value.Value; set => _value.OnNext(value); }
        public IObservable<double?> ValueChange => _value;
        public string Format { get; private set; }
        public IObservable<string> FormatChange => _format;
        public void ChangeFormat(string format) { Format = format; _format.OnNext(format); }
        /// <summary>
        /// Uses the invariant culture, so Value 1.5 with Format "F2" gives "1.50" whatever the
        /// machine's locale is; a null Value gives an empty string.
        /// </summary>
        public string GetFormattedValue() => Value?.ToString(Format, System.Globalization.CultureInfo.InvariantCulture) ?? "";
        public bool IsEnabled { get; private set; }
        /// <summary>
        /// Only the flag changes, because IsEnabledChange never emits.
        /// </summary>
        public void Enable() => IsEnabled = true;
        public void Disable() => IsEnabled = false;
        public string Units => "mm";

        public object OValue => Value;
        public IObservable<object> OValueChange => Observable.Never<object>();
        public IObservable<bool> IsEnabledChange => Observable.Never<bool>();
        public PassFail PassFail => PassFail.None;
        public IObservable<PassFail> PassFailChange => Observable.Never<PassFail>();
        public string FailureMessage => "";
        public string DisplayName => "";
        public IObservable<string> DisplayNameChange => Observable.Never<string>();
        public bool IsIso => false;
        public IObservable<Tuple<bool, string>> IsoChange => Observable.Never<Tuple<bool, string>>();
        public string IsoReference => "";
        public string Name => Identifier.ResultIdentifier.Name;
        public IObservable<string> UnitsChange => Observable.Never<string>();
        /// <summary>
        /// ApertureName and Name come from the identifier passed to the constructor.
        /// </summary>
        public string ApertureName => Identifier.ApertureName.Value;
        public bool IncludeParitionInDisplayName { get; set; }
        public IResultValueTranslator Translator => null;
        public IObservable<IResultValueTranslator> TranslatorChange => Observable.Never<IResultValueTranslator>();
        public DateTime? DateTimeValue => null;
        public IObservable<DateTime?> DateTimeValueChange => Observable.Never<DateTime?>();
        public bool IsDisposed => false;
        /// <summary>
        /// The accessors drop every handler, so Disposed never fires.
        /// </summary>
        public event EventHandler Disposed { add { } remove { } }
        public void Dispose() { }
    }

    internal static class Eventually
    {
        /// <summary>Waits for work the view models hand to the thread pool (throttles, Task.Run).</summary>
        public static void True(Func<bool> condition)
        {
            // At most 200 checks 10 ms apart, which is about two seconds plus the time the
            // condition takes; the loop stops early once the condition holds.
            for (var i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(10);
            }

            // The condition is checked once more, so a timeout fails through xUnit instead of
            // returning quietly.
            Xunit.Assert.True(condition());
        }
    }
}

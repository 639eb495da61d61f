/*
 * Wraps a result identifier in a listener over a translated result fetched from the results
 * provider. It exposes value, date-time, format and translator both as properties and as
 * observables. The constructor wires each change stream of a TranslatedResultChangeRouter to an
 * update method. EnableInternal fetches the translated result lazily and registers the router as
 * its server callback, while DisableInternal unregisters it and clears the result and translator.
 * GetFormattedValue picks a formatter by result type and returns NOT_AVAILABLE for null, NaN or
 * infinite values.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using EvsaLix.Extensions;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI;
using EvsaLix.UI.Results;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared.Routers;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.UI.Client.Results
{
    public sealed class TranslatedResultListener : ResultListenerBase, ITranslatedResultListener
    {
        private readonly Subject<DateTime?> _dateTimeObservable;
        private readonly Subject<string> _formatChangeObservable;
        /// <summary>
        /// The router is the only path by which server-side changes reach this listener. It is
        /// registered in EnableInternal and removed in DestroyTranslatedResult.
        /// </summary>
        private readonly TranslatedResultChangeRouter _resultRouter;
        private readonly IResultsProvider _resultsProvider;
        private readonly bool _displayed;
        /// <summary>
        /// Being a BehaviorSubject, it replays the latest translator, starting with null, to each
        /// new subscriber.
        /// </summary>
        private readonly BehaviorSubject<IResultValueTranslator> _translatorChangeSubject;
        private IResultValueTranslator _translator;

        public TranslatedResultListener(ResultValueIdentifier resultValueIdentifier, IResultsProvider resultsProvider,
                                        IResultDisplayInfoProvider2 resultDisplayInfoProvider, bool displayed)
            : base(resultValueIdentifier, resultDisplayInfoProvider)
        {
            _resultsProvider = resultsProvider ?? throw new ArgumentNullException("resultsProvider");
            _displayed = displayed;
            
            _translatorChangeSubject = new BehaviorSubject<IResultValueTranslator>(null).DisposeWith(this);
            _formatChangeObservable = new Subject<string>().DisposeWith(this);
            _dateTimeObservable = new Subject<DateTime?>().DisposeWith(this);
            _resultRouter = new TranslatedResultChangeRouter();
            // If a router stream completes without emitting, DefaultIfEmpty still delivers a
            // default value once: null, PassFail.NotSet, (false, empty), or an empty string.
            _resultRouter.ObserveValueChanged().DefaultIfEmpty().Subscribe(UpdateValue).DisposeWith(this);
            _resultRouter.ObserveOValueChanged().DefaultIfEmpty().Subscribe(UpdateOValue).DisposeWith(this);
            _resultRouter.ObserveDateTimeValueChanged().DefaultIfEmpty().Subscribe(UpdateDateTimeValue).DisposeWith(this);
            _resultRouter.ObserveUnitsChanged().DefaultIfEmpty().Subscribe(UpdateUnits).DisposeWith(this);
            // The failure message is taken from the underlying result only when it implements
            // IResultPassFailInfo; otherwise it is null.
            _resultRouter.ObservePassFailChanged().DefaultIfEmpty(PassFail.NotSet).Subscribe(passFail =>
                                                                                                 {
                                                                                                     string failureMessage = null;
                                                                                                     var resultPassFailInfo = TranslatedResult.Result as IResultPassFailInfo;
                                                                                                     if (resultPassFailInfo != null) failureMessage = resultPassFailInfo.FailureMessage;
                                                                                                     UpdatePassFail(passFail, failureMessage);
                                                                                                 }).DisposeWith(this);
            // The tuple items are passed to UpdateIso in reverse order, the string first and the
            // bool second.
            _resultRouter.ObserveIsoChanged().DefaultIfEmpty(Tuple.Create(false, string.Empty)).Subscribe(t => UpdateIso(t.Item2, t.Item1)).DisposeWith(this);
            _resultRouter.ObserveFormatChanged().DefaultIfEmpty(String.Empty).Subscribe(UpdateFormat).DisposeWith(this);
            _resultRouter.ObserveDisplayNameChanged().DefaultIfEmpty(String.Empty).Subscribe(UpdateDisplayName).DisposeWith(this);

            // Translator swaps come through a plain event rather than an observable and are
            // handled in TranslatorChanged.
            _resultRouter.TranslatorChange += TranslatorChanged;

            AddDisposable(_translatorChangeSubject);
        }
        
        public IResult Result => TranslatedResult?.Result;

        public ITranslatedResult TranslatedResult { get; private set; }

        public DateTime? DateTimeValue { get; private set; }

        public IObservable<DateTime?> DateTimeValueChange => _dateTimeObservable;

        public string Format => TranslatedResult?.Format;

        public IObservable<string> FormatChange => _formatChangeObservable;

        public IResultValueTranslator Translator
        {
            get => _translator;
            private set
            {
                // Assigning the same instance again is ignored, so subscribers are never told
                // twice about one translator. After disposal the field still changes but nothing
                // is emitted.
                if (ReferenceEquals(_translator, value))
                    return;

                _translator = value;
                if (IsDisposed == false)
                    _translatorChangeSubject.OnNext(value);
            }
        }

        public IObservable<IResultValueTranslator> TranslatorChange => _translatorChangeSubject;

        public void ChangeFormat(string format)
        {
            if (TranslatedResult == null)
                return;

            // A null or empty format falls back to the translator's default format. With no
            // translator the format becomes null.
            TranslatedResult.Format = !string.IsNullOrEmpty(format) ? format : Translator?.DefaultFormat;
        }

        public override string GetFormattedValue()
        {
            if (TranslatedResult == null)
                return string.Empty;

            // DateTime results format DateTimeValue, OptimizedObject results format OValue, and
            // every other type formats the numeric Value.
            switch (TranslatedResult.Result.ResultType)
            {
                case ResultType.DateTime:
                    return GetFormattedValue(DateTimeValue);

                case ResultType.OptimizedObject:
                    return GetFormattedValue(OValue);

                default:
                    return GetFormattedValue(Value);
            }
        }

        private void TranslatorChanged(object sender)
        {
            // Senders that are not IResultValueTranslator are ignored. After a valid swap the
            // current format is emitted again so subscribers can re-render.
            var newTranslator = sender as IResultValueTranslator;
            if (newTranslator == null)
                return;

            Translator = newTranslator;
            UpdateFormat(TranslatedResult.Format);
        }

        private string GetFormattedValue(double? value)
        {
            if (value == null)
                return NOT_AVAILABLE;

            if (double.IsNaN(value.Value) || double.IsInfinity(value.Value))
                return NOT_AVAILABLE;

            // For example, with Format "F2", 3.14159 becomes "3.14". A null Format gives the
            // general numeric format.
            return value.Value.ToString(Format);
        }

        private string GetFormattedValue(DateTime? value)
        {
            if (value == null)
                return NOT_AVAILABLE;

            return value.Value.FormatForDisplay();
        }

        private string GetFormattedValue(object value)
        {
            if (value == null)
                return NOT_AVAILABLE;

            return value.ToString();
        }

        protected override void DisableInternal()
        {
            DestroyTranslatedResult();
        }

        protected override void EnableInternal()
        {
            var result = GetTranslatedResult();
            // The router receives changes only when the translated result supports server change.
            // An EventRefresh follows registration straight away.
            if (result is ISupportServerChange supportServerChange)
            {
                supportServerChange.AddCallback(_resultRouter);
                supportServerChange.EventRefresh(_resultRouter);
            }
        }

        private void DestroyTranslatedResult()
        {
            // The callback is removed before the reference is dropped. Clearing Translator emits
            // null on TranslatorChange.
            if (TranslatedResult != null)
            {
                if (TranslatedResult is ISupportServerChange supportServerChange)
                {
                    supportServerChange.RemoveCallback(_resultRouter);
                }
                
                TranslatedResult = null;
                Translator = null;
            }
        }

        private ITranslatedResult GetTranslatedResult()
        {
            // The provider is called only while no translated result is cached. If it returns
            // null, the next call asks again.
            if (TranslatedResult == null)
            {
                TranslatedResult = _resultsProvider.GetTranslatedResult(Identifier, _displayed);
                if (TranslatedResult != null)
                {
                    // Display name, then translator, then format are pushed so the listener
                    // reflects the new result at once.
                    UpdateDisplayName(TranslatedResult.DisplayName);
                    Translator = TranslatedResult.Translator;
                    UpdateFormat(TranslatedResult.Format);
                }
            }
            return TranslatedResult;
        }

        private void UpdateDateTimeValue(DateTime? value)
        {
            // The property is set before the emission, so subscribers that read DateTimeValue see
            // the new value.
            DateTimeValue = value;
            _dateTimeObservable.OnNext(value);
        }

        private void UpdateFormat(string format)
        {
            _formatChangeObservable.OnNext(format);
        }
    }
}

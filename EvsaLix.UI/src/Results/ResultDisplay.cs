/*
 * Shows one primary result value and any number of named secondary values, each driven by a
 * translated result listener, with an on/off state that can be toggled. SetValueListener and
 * SetSecondaryListener subscribe to a listener's change streams and push text, pass/fail, units,
 * display info and format into bindable objects. Enabling and disabling run under one semaphore:
 * Enable, Disable, the toggle command and listener replacement all go through it. Disabling clears
 * what is shown; enabling re-enables the listeners and refreshes every value. Each listener's
 * subscriptions are kept in a CompositeDisposable keyed by that listener, and the whole set is
 * disposed with the view model.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using EvsaLix.Extensions;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI.Charts;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;
using JetBrains.Annotations;
using ReactiveUI;

namespace EvsaLix.UI.Results
{
    public class ResultDisplay : ViewModelBase, IResultDisplay, IChartableResult, IResultDisplayCollectionized
    {
        /// <summary>
        /// A single shared "---" instance is returned by the indexer for any name without a
        /// secondary value, so it must never be changed through a binding.
        /// </summary>
        private static readonly ResultDisplayValue EmptyValueDisplay = new ResultDisplayValue("---");
        /// <summary>
        /// The semaphore has one slot and is not reentrant, so code that runs while it is held
        /// (EnableResult, DisableResult, setup actions) must not call Enable, Disable or
        /// InvalidateEnabledState, or the thread would block on itself.
        /// </summary>
        private readonly SemaphoreSlim                                     _enableSemaphore     = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Each CompositeDisposable holds the listener itself plus its subscriptions, so disposing
        /// the entry also disposes the listener.
        /// </summary>
        private readonly Dictionary<ITranslatedResultListener, CompositeDisposable> _disposables     = new Dictionary<ITranslatedResultListener, CompositeDisposable>();
        private readonly Dictionary<string, ITranslatedResultListener>              _secondaryListeners = new Dictionary<string, ITranslatedResultListener>();
        /// <summary>
        /// Secondary values are created lazily per listener name and removed wholesale by Clear,
        /// which is why the indexer has a fallback.
        /// </summary>
        private readonly ConcurrentDictionary<string, ResultDisplayValue>           _secondaryValues = new ConcurrentDictionary<string, ResultDisplayValue>();
        private          bool                        _allowToggle;
        private          ResultDisplayInfo           _displayInfo;
        private          bool                        _isEnabled;
        private          bool                        _isVisible;
        private          ResultDisplayFormat         _overrideFormat;
        private          ResultDisplayFormat         _preferredFormat;
        private          SortOrder                   _sortOrder;
        private          string                      _units;
        private          ITranslatedResultListener   _valueListener;

        /// <inheritdoc />
        public ResultDisplay(ResultDisplayInfo displayInfo, ResultValueIdentifier identifier)
        {
            DisplayInfo = displayInfo ?? throw new ArgumentNullException(nameof(displayInfo));
            Identifier  = identifier;
            // The value object is created once and then mutated in place, so bindings to Value
            // stay attached across listener changes.
            Value       = new ResultDisplayValue(string.Empty);
            IsVisible   = true;
            AllowToggle = true;

            // The command hands the work to Toggle, which waits for the semaphore asynchronously
            // instead of blocking the calling thread.
            ToggleCommand =
                    ReactiveCommand.CreateFromTask(
                                                   async _ =>
                                                   {
                                                       await Toggle().ConfigureAwait(false);
                                                   });
            
            // On disposal the display is disabled first, so listeners are told to stop, and only
            // then are all stored subscription groups disposed.
            Disposable.Create(_disposables, d =>
            {
                Disable();
                foreach (var result in d) { result.Value.Dispose(); }
            }).DisposeWith(this);
        }

        [PublicAPI] public ReactiveCommand<Unit, Unit> ToggleCommand { get; }
        
        [PublicAPI]
        public bool AllowCharting { get; set; }

        public ResultValueIdentifier Identifier { get; }

        /// <inheritdoc />
        public bool IsEnabled
        {
            get => _isEnabled;
            private set => UpdateProperty(ref _isEnabled, value);
        }

        /// <inheritdoc />
        public IObservable<bool> EnabledChange => this.WhenAnyValue(x => x.IsEnabled);

        /// <inheritdoc />
        public ResultDisplayInfo DisplayInfo
        {
            get => _displayInfo;
            protected set => UpdateProperty(ref _displayInfo, value);
        }

        /// <inheritdoc />
        public ResultDisplayValue Value { get; }

        /// <inheritdoc />
        public string Units
        {
            get => _units;
            set => UpdateProperty(ref _units, value);
        }

        /// <inheritdoc />
        public SortOrder SortOrder
        {
            get => _sortOrder;
            set => UpdateProperty(ref _sortOrder, value);
        }

        /// <inheritdoc />
        public void Disable()
        {
            // When toggling is not allowed this returns before taking the lock and leaves
            // IsEnabled as it is.
            if (!AllowToggle) { return; }

            try
            {
                _enableSemaphore.Wait();
                // DisableResult runs only on a real transition from enabled, so calling Disable
                // twice does not clear or disable the listeners twice.
                if(IsEnabled) { DisableResult(); }
                IsEnabled = false;
            }
            finally
            {
                _enableSemaphore.Release();
            }
        }

        /// <inheritdoc />
        public void Enable()
        {
            if (!AllowToggle) { return; }

            try
            {
                _enableSemaphore.Wait();
                // Mirrors Disable: EnableResult runs only when moving from disabled to enabled.
                if(!IsEnabled) { EnableResult(); }
                IsEnabled = true;
            }
            finally
            {
                _enableSemaphore.Release();
            }
        }

        /// <inheritdoc />
        public virtual void SetValueListener(ITranslatedResultListener listener)
        {
            // The whole replacement runs under the enable lock, and InvalidateEnabledState then
            // reapplies the current enabled state to the new listener.
            InvalidateEnabledState(
                                   () =>
                                   {
                                       // Disposing the old listener's group stops its
                                       // subscriptions before the new listener is wired, so late
                                       // events from the old one cannot overwrite the new value.
                                       DisposeListener(_valueListener);                                                                           

                                       // The shown value and units are reset before wiring, so
                                       // nothing from the previous listener lingers if the new one
                                       // is null.
                                       Value.Value = "---";
                                       UpdateUnits(null);
                                       _valueListener = listener;
                                       if (_valueListener != null)
                                       {
                                           var listenDisposables = new CompositeDisposable
                                           {
                                               _valueListener
                                           };

                                           // Any change in value, pass/fail, the O value, the
                                           // date-time value or the format becomes one signal that
                                           // reformats the whole display value. StartWith fires it
                                           // once right away, so the value is filled in as soon as
                                           // the subscription is made.
                                           _valueListener.ValueChange.Select(_ => Unit.Default)
                                                           .Merge(_valueListener.PassFailChange.Select(_ => Unit.Default))
                                                           .Merge(_valueListener.OValueChange.Select(_ => Unit.Default))
                                                           .Merge(_valueListener.DateTimeValueChange.Select(_ => Unit.Default))
                                                           .Merge(_valueListener.FormatChange.Select(_ => Unit.Default))
                                                           .StartWith(Unit.Default)
                                                           .Subscribe(_ => UpdateCurrentValue(Value, _valueListener))
                                                           .DisposeWith(listenDisposables);

                                           // Units and the preferred format are refreshed
                                           // together, because a new translator can change both
                                           // the units and how the value should be formatted.
                                           _valueListener.UnitsChange.Select(_ => Unit.Default)
                                                           .Merge(_valueListener.TranslatorChange.Select(_ => Unit.Default))
                                                           .StartWith(Unit.Default)
                                                           .Subscribe(_ =>
                                                   {
                                                       UpdateUnits(_valueListener);
                                                       UpdatePreferredFormat();
                                                   }).DisposeWith(listenDisposables);

                                           // A display name or ISO change rebuilds DisplayInfo
                                           // through GetDisplayInfo, which keeps existing fields
                                           // wherever the listener gives a blank.
                                           _valueListener.DisplayNameChange.Select(_ => Unit.Default)
                                                           .Merge(_valueListener.IsoChange.Select(_ => Unit.Default))
                                                           .StartWith(Unit.Default)
                                                           .Subscribe(_ => DisplayInfo = GetDisplayInfo(_valueListener));

                                           _disposables.SetOrAddValue(listener, listenDisposables);
                                       }
                                   });               
        }

        /// <inheritdoc />
        public void SetSecondaryListener(string listenerName, ITranslatedResultListener listener)
        {
            InvalidateEnabledState(
                                   () =>
                                   {
                                       // A listener already registered under this name has its
                                       // group disposed before it is replaced, the same way the
                                       // primary listener is handled.
                                       if (_secondaryListeners.ContainsKey(listenerName))
                                       { DisposeListener(_secondaryListeners[listenerName]); }

                                       // A null listener is still stored under the name, so the
                                       // name stays known; DisableResult, EnableResult and
                                       // UpdateFormat all tolerate null entries.
                                       _secondaryListeners.SetOrAddValue(listenerName, listener);

                                       if (listener != null)
                                       {
                                           var listenDisposables = new CompositeDisposable
                                           {
                                               listener
                                           };

                                           var stream = listener.ValueChange.Select(_ => Unit.Default)
                                                           .Merge(listener.PassFailChange.Select(_ => Unit.Default))
                                                           .Merge(listener.OValueChange.Select(_ => Unit.Default))
                                                           .Merge(listener.DateTimeValueChange.Select(_ => Unit.Default))
                                                           .Merge(listener.FormatChange.Select(_ => Unit.Default));
                                           stream
                                                   .StartWith(Unit.Default)
                                                   .Subscribe(
                                                              _ =>
                                                              {
                                                                  // The slot is created on the first event, and
                                                                  // "Item[]" is raised so indexer bindings such as
                                                                  // ["name"] fetch the new object instead of the
                                                                  // shared placeholder.
                                                                  if (!_secondaryValues.ContainsKey(listenerName))
                                                                  {
                                                                      _secondaryValues[listenerName] = new ResultDisplayValue(string.Empty);
                                                                      NotifyOfPropertyChange("Item[]");
                                                                  }

                                                                  UpdateCurrentValue(_secondaryValues[listenerName], listener);
                                                              })
                                                   .DisposeWith(listenDisposables);
                                           _disposables.SetOrAddValue(listener, listenDisposables);
                                       }
                                   });
        }

        [PublicAPI]
        public ResultDisplayValue this[string result]
        {
            // Unknown names give the shared "---" placeholder rather than null, so bindings always
            // have an object to show.
            get => _secondaryValues.TryGetValue(result, out var value) ? value : EmptyValueDisplay;

            private set
            {
                // Assigning null removes the entry. Either way "Item[]" is raised so indexer
                // bindings re-read.
                if (value == null)
                {
                    _secondaryValues.TryRemove(result, out _);
                }
                else
                {
                    _secondaryValues[result] = value;
                }
                NotifyOfPropertyChange("Item[]");
            }
        }

        [PublicAPI]
        public bool AllowToggle
        {
            get => _allowToggle;
            set => UpdateProperty(ref _allowToggle, value);
        }

        /// <inheritdoc />
        public bool IsVisible
        {
            get => _isVisible;
            set => UpdateProperty(ref _isVisible, value);
        }

        /// <inheritdoc />
        public IObservable<bool> VisibleChange => this.WhenAnyValue(x => x.IsVisible);

        /// <inheritdoc />
        public ResultDisplayFormat PreferredFormat
        {
            get => _preferredFormat;
            set
            {
                // The field is set directly and then pushed to all listeners; OverrideFormat, if
                // set, still wins over this value.
                _preferredFormat = value;
                UpdatePreferredFormat();
            }
        }

        /// <inheritdoc />
        public ResultDisplayFormat OverrideFormat
        {
            get => _overrideFormat;
            set
            {
                _overrideFormat = value;
                UpdatePreferredFormat();
            }
        }

        ICommand IResultDisplay.ToggleCommand => ToggleCommand;

        #region Implementation of IResultDisplayCollectionized
        /// <inheritdoc />
        public ResultDisplayCollection Collection { get; set; }
        #endregion Implementation of IResultDisplayCollectionized

        protected virtual void DisableResult()
        {
            ((IResultValueListener) _valueListener)?.Disable();
            // Null entries left by SetSecondaryListener(name, null) are skipped before the cast.
            foreach (var listener in _secondaryListeners.Where(listener => listener.Value != null))
            {
                ((IResultValueListener) listener.Value).Disable();
            }

            // Clear runs after the listeners are disabled, so no later event refills the values
            // that were just reset.
            Clear();
        }

        protected virtual void EnableResult()
        {
            // After enabling, units, format and value are pulled at once instead of waiting for
            // the listener's next change event.
            if (_valueListener != null)
            {
                ((IResultValueListener) _valueListener).Enable();

                UpdateUnits(_valueListener);
                UpdateFormat(_valueListener);
                UpdateCurrentValue(Value, _valueListener);
            }

            foreach (var item in from listener in _secondaryListeners where listener.Value != null select (Name: listener.Key, Listener: listener.Value))
            {
                var (name, listener) = item;
                ((IResultValueListener) listener).Enable();

                UpdateFormat(listener);

                // Clear removed all secondary values when the display was disabled, so the slots
                // are recreated here and bindings are told through "Item[]".
                if (!_secondaryValues.ContainsKey(name))
                {
                    _secondaryValues[name] = new ResultDisplayValue(string.Empty);
                    NotifyOfPropertyChange("Item[]");
                }

                UpdateCurrentValue(_secondaryValues[name], listener);
            }
        }

        /// <summary>
        /// Runs a change to the listener set under the enable lock and then reapplies the current
        /// state. If enabled, EnableResult turns on and refreshes every listener, including new
        /// ones. Otherwise DisableResult turns them off and clears the display.
        /// </summary>
        protected void InvalidateEnabledState([NotNull] Action setupAction)
        {
            if (setupAction == null)
            { throw new ArgumentNullException(nameof(setupAction)); }

            try
            {
                _enableSemaphore.Wait();
                setupAction();
                if (IsEnabled)
                {
                    EnableResult();
                    return;
                }

                DisableResult();
            }
            finally
            {
                _enableSemaphore.Release();
            }
        }

        private void Clear()
        {
            Value.Value = "---";
            UpdateUnits(null);

            // After this, every secondary name reads as the shared placeholder until EnableResult
            // or a listener event creates its slot again.
            _secondaryValues.Clear();
        }

        private void DisposeListener([CanBeNull] ITranslatedResultListener listener)
        {
            // A null listener is a normal case (no previous primary or secondary listener) and is
            // ignored.
            if (listener == null)
            { return; }

            if (_disposables.TryGetValue(listener, out var disposable))
            { disposable.Dispose(); }
        }

        private static string GetCurrentUnits(ITranslatedResultListener listener)
        {
            // Both a null listener and a null Units give an empty string, so the Units property is
            // never null after an update.
            var units = listener?.Units;
            if (units == null)
            { units = string.Empty; }

            return units;
        }

        private static void UpdateCurrentValue([NotNull] ResultDisplayValue valueDisplay, [CanBeNull] IResultListener listener)
        {
            PassFail result = PassFail.Disabled;
            string failureMessage = string.Empty;
            string value = string.Empty;

            // A missing or disabled listener produces an empty value with PassFail.Disabled and no
            // failure message. For example, right after SetValueListener the value is "---", and
            // the StartWith update turns it into "" if that listener is disabled.
            if (listener != null && listener.IsEnabled)
            {
                // When the listener is the translated kind, the three values are read through that
                // interface; otherwise the base IResultListener members are used.
                if (listener is ITranslatedResultListener translatedListener)
                {
                    failureMessage = translatedListener.FailureMessage;
                    result         = translatedListener.PassFail;
                    value          = translatedListener.GetFormattedValue();
                }
                else
                {
                    failureMessage = listener.FailureMessage;
                    result         = listener.PassFail;
                    value          = listener.GetFormattedValue();
                }
            }

            // All three properties are always written, so a value left from an earlier pass/fail
            // or failure message is overwritten even when the new one is empty.
            valueDisplay.Value = value;
            valueDisplay.PassFailResult = result;
            valueDisplay.FailureMessage = failureMessage;
        }

        private ResultDisplayInfo GetDisplayInfo(IResultListener listener)
        {
            // With no listener, the current info is kept unchanged.
            if (listener == null)
            { return DisplayInfo; }

            var existingDefinition = DisplayInfo.ResultDefinition;
            // A non-blank ISO reference from the listener replaces the existing one. A blank or
            // whitespace one keeps the existing definition's reference.
            var iso = !string.IsNullOrWhiteSpace(listener.IsoReference) ? new IsoReference(listener.IsoReference) : existingDefinition.IsoReference;
            var displayName = listener.DisplayName;
            // A whitespace-only name such as "  " counts as missing and falls back to the current
            // display name.
            if (string.IsNullOrWhiteSpace(displayName))
            { displayName = DisplayInfo.DisplayName; }

            // The definition is rebuilt with only the name and ISO reference replaced; every other
            // field is copied from the existing definition.
            var definition = new ResultDefinition(existingDefinition.Identifier,
                                                  existingDefinition.ResultType,
                                                  displayName,
                                                  existingDefinition.Description,
                                                  existingDefinition.Calculation,
                                                  existingDefinition.AreStatisticsSupported,
                                                  existingDefinition.IsHidden,
                                                  iso);

            // The description always comes from the current DisplayInfo, while the ISO flag comes
            // from the listener.
            return new ResultDisplayInfo(definition,
                                         displayName,
                                         DisplayInfo.Description,
                                         listener.IsIso);
        }

        private async Task Toggle()
        {
            try
            {
                // The wait is asynchronous, so a command run from the UI thread does not block
                // while another enable, disable or setup action holds the lock.
                await _enableSemaphore.WaitAsync().ConfigureAwait(false);
                if (IsEnabled)
                {
                    // The listener work runs on the thread pool, and IsEnabled changes only after
                    // it finishes, while the lock is still held, so observers of EnabledChange see
                    // the new state only when the work is done.
                    await Task.Run(DisableResult).ConfigureAwait(false);
                    IsEnabled = false;
                }
                else
                {
                    await Task.Run(EnableResult).ConfigureAwait(false);
                    IsEnabled = true;
                }
            }
            finally
            {
                _enableSemaphore.Release();
            }
        }

        private void UpdateFormat(ITranslatedResultListener valueListener)
        {
            // The override wins over the preferred format. If both are null, ChangeFormat is
            // called with null.
            var format = OverrideFormat ?? PreferredFormat;

            // The null-conditional call lets this be used directly on the possibly null primary
            // listener and on null secondary entries.
            valueListener?.ChangeFormat(format?.FormatString);
        }
        private void UpdatePreferredFormat()
        {
            UpdateFormat(_valueListener);
            // Every secondary entry, null ones included, is sent through UpdateFormat, which
            // ignores nulls.
            _secondaryListeners.Values.ForEach(UpdateFormat);
        }

        private void UpdateUnits(ITranslatedResultListener listener)
        {
            // Going through the Units setter raises property change, so a bound units label
            // updates; a null listener resets it to the empty string.
            Units = GetCurrentUnits(listener);
        }
    }
}

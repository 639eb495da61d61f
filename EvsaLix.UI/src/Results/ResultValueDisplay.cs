/*
 * Base view model for one displayed result value: it holds the display name info, the enabled and
 * visible state and the number format, and leaves value lookup, value refresh and unit text to
 * derived types. The effective format comes from a preferred format and an optional override, and
 * each change to either recomputes it and calls UpdateUnits. Enable and Disable obey AllowToggle,
 * while ToggleCommand flips the state directly. ReactiveUI observables expose IsEnabled and
 * IsVisible changes to subscribers.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using ReactiveUI;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Results;
using EvsaLix.UI.ViewModels;
using EvsaLix.UI.Views;

namespace EvsaLix.UI.Results {
    public abstract class ResultValueDisplay : ViewModelBase, IResultDisplay {
        /// <summary>
        /// One shared placeholder instance that derived types can hand out.
        /// </summary>
        protected static readonly ResultDisplayValue EmptyDisplayValue = new ResultDisplayValue("---");
        /// <summary>
        /// Kept unchanged, so UpdateDisplayName always builds from, or returns to, the info passed
        /// at construction.
        /// </summary>
        private readonly ResultDisplayInfo _originalDisplayInfo;
        private bool _allowToggle;
        private ResultDisplayInfo _displayInfo;
        private bool _isEnabled;
        private bool _isVisible;
        private ResultDisplayFormat _overrideFormat;
        private ResultDisplayFormat _preferredFormat;
        
        private string _units;

        protected ResultValueDisplay(ResultDisplayCollection collection, ResultDisplayInfo resultDisplayInfo, ResultValueIdentifier resultValueIdentifier) {
            _originalDisplayInfo = resultDisplayInfo ?? throw new ArgumentNullException(nameof(resultDisplayInfo));
            Value = new ResultDisplayValue(string.Empty);
            Identifier = resultValueIdentifier ?? throw new ArgumentNullException(nameof(resultValueIdentifier));
            Collection = collection ?? throw new ArgumentNullException(nameof(collection));
            IsVisible = true;
            AllowToggle = true;
            DisplayInfo = _originalDisplayInfo;
            // Setting PreferredFormat here calls the abstract UpdateUnits while the base
            // constructor is still running, before any derived constructor body, so overrides run
            // before their own constructor-set fields exist.
            PreferredFormat = new ResultDisplayFormat(3, ResultValueNotation.Decimal);
            // SortOrder is copied once; later display name changes do not alter it.
            SortOrder = resultDisplayInfo.SortOrder;

            ToggleCommand = ReactiveCommand.Create(Toggle);
        }

        public ResultDisplayCollection Collection { get; }
        public ResultDisplayInfo DisplayInfo {
            get => _displayInfo;
            private set => UpdateProperty(ref _displayInfo, value);
        }
        public ResultValueIdentifier Identifier { get; }
        public ResultDisplayValue Value { get; }

        public string Units {
            get => _units;
            protected set => UpdateProperty(ref _units, value);
        }

        public bool IsEnabled {
            get => _isEnabled;
            set => UpdateProperty(ref _isEnabled, value);
        }

        /// <summary>
        /// WhenAnyValue emits the current IsEnabled on subscription and then each change.
        /// </summary>
        public IObservable<bool> EnabledChange => this.WhenAnyValue(x => x.IsEnabled);

        public ICommand ToggleCommand { get; }

        public bool AllowToggle {
            get => _allowToggle;
            set => UpdateProperty(ref _allowToggle, value);
        }

        public SortOrder SortOrder { get; set; }

        public ResultDisplayFormat PreferredFormat {
            get => _preferredFormat;
            set {
                _preferredFormat = value;
                // The override wins when set: with preferred (3, Decimal) and no override the
                // actual format is (3, Decimal); an override replaces it until cleared.
                ActualDisplayFormat = OverrideFormat ?? value;
                UpdateUnits();
            }
        }

        public ResultDisplayFormat OverrideFormat {
            get => _overrideFormat;
            set {
                _overrideFormat = value;
                // Null clears the override and restores PreferredFormat as the effective format.
                ActualDisplayFormat = value ?? PreferredFormat;
                UpdateUnits();
            }
        }

        /// <summary>
        /// No-op when already disabled or when AllowToggle is false, so locked displays keep their
        /// state.
        /// </summary>
        public void Disable() {
            if (IsEnabled == false || AllowToggle == false) {
                return;
            }

            IsEnabled = false;
        }

        public void Enable() {
            if (IsEnabled || AllowToggle == false) {
                return;
            }

            IsEnabled = true;
        }

        public bool IsVisible {
            get => _isVisible;
            set => UpdateProperty(ref _isVisible, value);
        }

        public IObservable<bool> VisibleChange => this.WhenAnyValue(x => x.IsVisible);

        /// <summary>
        /// Null or empty restores the original info; any other name yields a new info copying
        /// definition, description and IsIso from the original, so repeated renames never stack.
        /// </summary>
        public void UpdateDisplayName(string displayName) {
            if (string.IsNullOrEmpty(displayName)) {
                DisplayInfo = _originalDisplayInfo;
                return;
            }

            DisplayInfo = new ResultDisplayInfo(_originalDisplayInfo.ResultDefinition, displayName, _originalDisplayInfo.Description,
                _originalDisplayInfo.IsIso);
        }

        public abstract ResultDisplayValue this[string result] { get; }

        protected ResultDisplayFormat ActualDisplayFormat { get; private set; }

        public abstract void UpdateValues(IResultValueCollection resultValueCollection);

        public abstract void UpdateUnits();

        /// <summary>
        /// Unlike Enable and Disable, this flips IsEnabled without checking AllowToggle.
        /// </summary>
        private void Toggle() {
            if (IsEnabled) {
                IsEnabled = false;
                return;
            }

            IsEnabled = true;
        }
    }
}

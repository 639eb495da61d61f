/*
 * Shows a non-numeric result as text. The first UpdateValues call that finds a value picks a
 * provider and keeps it for all later calls: a string provider if the value is a
 * StringResultValue, otherwise a general one. The provider caches the last value it read, so
 * UpdateUnits can redraw without a collection. Visibility follows whether the display value ends
 * up empty.
 */
using System.Runtime.CompilerServices;
using EvsaLix.Results;
using EvsaLix.Results.Translation;

namespace EvsaLix.UI.Results
{
    public class ObjectResultValueDisplay : ResultValueDisplay
    {
        /// <summary>
        /// A non-generic base, so the display can hold one provider field whatever result type the
        /// provider was built for.
        /// </summary>
        private abstract class DisplayValueProvider
        {
            public abstract void UpdateDisplayValue(ResultDisplayValue displayValue);
            public abstract void UpdateDisplayValue(ResultDisplayValue displayValue, IResultValueCollection resultValueCollection, ResultValueIdentifier identifier);
        }

        private abstract class DisplayValueProvider<T> : DisplayValueProvider where T : IResultValue
        {
            /// <summary>
            /// The cached value, replaced by each collection update and redrawn by the one-argument
            /// overload.
            /// </summary>
            private T _lastValue;

            protected abstract void UpdateDisplayValue(ResultDisplayValue displayValue, T resultValue);

            protected DisplayValueProvider(T lastValue)
            {
                _lastValue = lastValue;
            }
            public override void UpdateDisplayValue(ResultDisplayValue displayValue) => UpdateDisplayValue(displayValue, _lastValue);

            public override void UpdateDisplayValue(ResultDisplayValue displayValue, IResultValueCollection resultValueCollection, ResultValueIdentifier identifier)
            {
                // The lookup is typed by T. Once a string provider is chosen, a later value that
                // is not a StringResultValue is treated as missing and shows ---.
                if (!resultValueCollection.TryGetValue(identifier, out _lastValue))
                {
                    displayValue.Value = "---";
                    return;
                }
                UpdateDisplayValue(displayValue, _lastValue);
            }
        }

        private sealed class DefaultDisplayValueProvider : DisplayValueProvider<IResultValue>
        {
            public DefaultDisplayValueProvider(IResultValue lastValue) : base(lastValue)
            {
            }

            protected override void UpdateDisplayValue(ResultDisplayValue displayValue, IResultValue resultValue)
            {
                displayValue.Value = ResultValueStringifier.Stringify(resultValue);
            }
        }

        private sealed class StringDisplayValueProvider : DisplayValueProvider<StringResultValue>
        {
            public StringDisplayValueProvider(StringResultValue stringResultValue) : base(stringResultValue)
            {
            }

            protected override void UpdateDisplayValue(ResultDisplayValue displayValue, StringResultValue resultValue)
            {
                displayValue.Value = ResultValueStringifier.Stringify(resultValue);
            }
        }

        private DisplayValueProvider? _displayValueProvider;

        public ObjectResultValueDisplay(ResultDisplayCollection collection, ResultDisplayInfo resultDisplayInfo, ResultValueIdentifier resultValueIdentifier) : base(collection, resultDisplayInfo, resultValueIdentifier)
        {
        }

        /// <summary>
        /// Object results carry no statistics, so every field name gives the shared empty display
        /// value.
        /// </summary>
        public override ResultDisplayValue this[string result] => ResultValueDisplay.EmptyDisplayValue;

        public override void UpdateUnits() => _displayValueProvider?.UpdateDisplayValue(Value);

        public override void UpdateValues(IResultValueCollection resultValueCollection)
        {
            if (_displayValueProvider == null)
            {
                // The string check comes first because a StringResultValue is also an IResultValue
                // and would match the general lookup.
                if (resultValueCollection.TryGetValue(Identifier, out StringResultValue? stringResultValue))
                {
                    _displayValueProvider = new StringDisplayValueProvider(stringResultValue);
                }
                else if (resultValueCollection.TryGetValue(Identifier, out IResultValue? resultValue))
                {
                    _displayValueProvider = new DefaultDisplayValueProvider(resultValue);
                }

                // If neither lookup finds a value, no provider is made and the next call tries
                // again.
                _displayValueProvider?.UpdateDisplayValue(Value);
            }
            else
            {
                _displayValueProvider?.UpdateDisplayValue(Value, resultValueCollection, Identifier);
            }

            // An empty display value hides the display and resets Units to null, so the next
            // visible update calls UpdateUnits again.
            if (Value.IsEmpty)
            {
                Units = null;
                IsVisible = false;

                return;
            }
            if (Units == null)
            {
                UpdateUnits();
            }

            if (!IsVisible)
            {
                IsVisible = true;
            }
        }
    }
}

/*
 * Shows a date-time result as text in a display value, looked up by identifier in each incoming
 * result collection. A missing result resets the text to a placeholder and hides the entry. A
 * result that is present sets the units if none are set yet, writes the stringified value and
 * makes the entry visible.
 */
namespace EvsaLix.UI.Results
{
    using System.Runtime.CompilerServices;

    using EvsaLix.Results;

    public class DateTimeResultValueDisplay
        : ResultValueDisplay
    {
        /// <summary>
        /// Holds the value from the most recent successful lookup, which UpdateUnits renders again.
        /// </summary>
        private DateTimeResultValue _lastValue;


        public DateTimeResultValueDisplay(ResultDisplayCollection collection, ResultDisplayInfo resultDisplayInfo, ResultValueIdentifier resultValueIdentifier) 
            : base(collection, resultDisplayInfo, resultValueIdentifier)
        {
        }

        /// <summary>
        /// Every key returns the shared empty display value.
        /// </summary>
        public override ResultDisplayValue this[string result] => EmptyDisplayValue;

        public override void UpdateUnits()
        {
            UpdateDisplayValue(Value, _lastValue);
        }

        public override void UpdateValues(IResultValueCollection resultValueCollection)
        {
            if(!resultValueCollection.TryGetValue(Identifier, out _lastValue))
            {
                Value.Value = "---";
                Units = null;
                IsVisible = false;

                return;
            }

            if (Units == null)
            {
                UpdateUnits();
            }

            UpdateDisplayValue(Value, _lastValue);

            if(!IsVisible)
            {
                IsVisible = true;
            }
        }

        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateDisplayValue(ResultDisplayValue displayValue, DateTimeResultValue resultValue)
        {
            displayValue.Value = resultValue.Stringify();
        }
    }
}

/*
 * Turns a numeric result and its standard statistics into display strings. The constructor sets up
 * one slot per standard statistic, keyed by statistic name for the shown text and by statistic
 * identifier for the cached value. UpdateValues reads the main value and each statistic from a
 * result collection, caches them and formats them through the translator. UpdateUnits reformats
 * the cached values after the translator's units change, without needing a new collection.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.Extensions.ValueTypes;

namespace EvsaLix.UI.Results
{
    public class NumericResultValueDisplay : ResultValueDisplay
    {
        private readonly IResultValueTranslator _translator;

        /// <summary>
        /// The last main value read by UpdateValues, kept so that UpdateUnits can reformat it
        /// without a collection.
        /// </summary>
        private NumericResultValue? _lastValue = null;
        private readonly Dictionary<StatisticValueIdentifier, NumericResultValue?> _lastStatisticValues = new Dictionary<StatisticValueIdentifier, NumericResultValue?>();
        private readonly List<(StatisticIdentifier statistic, StatisticValueIdentifier identifier)> _statisticFieldNames = new List<(StatisticIdentifier, StatisticValueIdentifier)>();
        private readonly Dictionary<string, ResultDisplayValue> _visibleStatisticValues = new Dictionary<string, ResultDisplayValue>();
        public NumericResultValueDisplay(ResultDisplayCollection collection, ResultDisplayInfo resultDisplayInfo, ResultValueIdentifier resultValueIdentifier, IResultValueTranslator translator) : base (collection, resultDisplayInfo, resultValueIdentifier)
        {
            _translator = translator ?? throw new ArgumentNullException(nameof(translator));
            foreach (StatisticIdentifier statistic in StatisticIdentifiers.StandardStatistics)
            {
                string fieldName = statistic.Name;
                StatisticValueIdentifier statisticIdentifier = Identifier.ForStatistic(statistic);
                _statisticFieldNames.Add((statistic, statisticIdentifier));
                _visibleStatisticValues.Add(fieldName, new ResultDisplayValue(String.Empty));
                _lastStatisticValues.Add(statisticIdentifier, null);
            }

        }


        /// <summary>
        /// Looks up the display slot by statistic name. A name outside the standard statistics
        /// throws KeyNotFoundException from the dictionary.
        /// </summary>
        public override ResultDisplayValue this[string result] => _visibleStatisticValues[result];

        public override void UpdateUnits()
        {
            Units = _translator?.Units;
            UpdateDisplayValue(Value, _lastValue);
            foreach ((StatisticIdentifier statistic, StatisticValueIdentifier identifier) in _statisticFieldNames)
            {
                _lastStatisticValues.TryGetValue(identifier, out var lastValue);
                UpdateStatisticDisplayValue(_visibleStatisticValues[statistic.Name], statistic, lastValue);
            }
        }

        public override void UpdateValues(IResultValueCollection resultValueCollection)
        {
            // The out argument overwrites _lastValue whether or not the lookup succeeds.
            if (!resultValueCollection.TryGetValue(Identifier, out _lastValue))
            {
                // With no main value, the display hides and shows --- for the value and for every
                // statistic. It also clears the cached statistics, so a later UpdateUnits formats
                // nulls rather than old values.
                Value.Value = "---";
                Units = null;
                IsVisible = false;
                foreach ((StatisticIdentifier statistic, StatisticValueIdentifier identifier) in _statisticFieldNames)
                {
                    _lastStatisticValues[identifier] = null;
                    _visibleStatisticValues[statistic.Name].Value = "---";
                }
                return;
            }

            // Units start null and are reset to null when a value goes missing, so the first value
            // after that reads units from the translator. UpdateUnits also formats the cached
            // values once before the next line formats the main value again.
            if (Units == null)
            {
                UpdateUnits();
            }
            UpdateDisplayValue(Value, _lastValue);

            if (!IsVisible)
            {
                IsVisible = true;
            }

            // When the collection has no statistics at all, every statistic slot is formatted from
            // null instead of being looked up.
            bool hasStatistics = resultValueCollection.Statistics.Count > 0;
            foreach ((StatisticIdentifier statistic, StatisticValueIdentifier identifier) in _statisticFieldNames)
            {
                if (!hasStatistics || !resultValueCollection.TryGetValue(identifier, out NumericResultValue? lastValue))
                {
                    // This assignment is needed because the short-circuit leaves lastValue
                    // unassigned when hasStatistics is false.
                    lastValue = null;
                }
                _lastStatisticValues[identifier] = lastValue;
                UpdateStatisticDisplayValue(_visibleStatisticValues[statistic.Name], statistic, lastValue);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateDisplayValue(ResultDisplayValue displayValue, NumericResultValue? resultValue) => displayValue.Value = ResultValueStringifier.Stringify(resultValue, _translator, ActualDisplayFormat?.FormatString);

        /// <summary>
        /// SampleSize is a count, so it skips the translator and uses the integer format string.
        /// Every other statistic is converted like the main value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateStatisticDisplayValue(ResultDisplayValue displayValue, StatisticIdentifier identifier, NumericResultValue? resultValue) => displayValue.Value = identifier.Name != "SampleSize" ? ResultValueStringifier.Stringify(resultValue, _translator, ActualDisplayFormat?.FormatString) : ResultValueStringifier.Stringify(resultValue, null, ActualDisplayFormat?.IntegerFormatString);
    }
}

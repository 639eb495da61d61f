/*
 * Describes one update to a strip chart series: the values to add, whether they replace all
 * existing points, and an optional timestamp before which older points are removed. The private
 * constructor means instances come only from the static factories. Each factory rejects a null
 * value list or a missing trim timestamp. HandleNewChartData applies the replace or append first
 * and the trim after it.
 */
using System;
using System.Collections.Generic;

namespace EvsaLix.UI.Charts
{
    public sealed class StripChartSeriesPart
    {
        private StripChartSeriesPart(IList<StripSeriesValue> newValues, DateTime? trimTimestamp, bool replace)
        {
            NewValues = newValues;
            TrimTimestamp = trimTimestamp;
            ReplaceAll = replace;
        }

        /// <summary>
        /// Stored as passed, not copied; for the params overloads it is the caller's array itself.
        /// </summary>
        public IList<StripSeriesValue> NewValues { get; }

        /// <summary>
        /// Null for Append and Replace parts; always set for AppendAndTrim and Trim.
        /// </summary>
        public DateTime? TrimTimestamp { get; }

        /// <summary>
        /// True only for parts made by Replace, which never carry a trim timestamp.
        /// </summary>
        public bool ReplaceAll { get; }

        public static StripChartSeriesPart Append(params StripSeriesValue[] newValues)
        {
            if (newValues == null)
            {
                throw new ArgumentNullException(nameof(newValues));
            }

            return new StripChartSeriesPart(newValues, null, false);
        }

        public static StripChartSeriesPart Append(IList<StripSeriesValue> newValues)
        {
            if (newValues == null)
            {
                throw new ArgumentNullException(nameof(newValues));
            }

            return new StripChartSeriesPart(newValues, null, false);
        }

        /// <summary>
        /// The parameter is nullable but null is rejected, so every part made here has a trim.
        /// </summary>
        public static StripChartSeriesPart AppendAndTrim(DateTime? trimTimestamp, IList<StripSeriesValue> newValues)
        {
            if (newValues == null)
            {
                throw new ArgumentNullException(nameof(newValues));
            }

            if (!trimTimestamp.HasValue)
            {
                throw new ArgumentNullException(nameof(trimTimestamp));
            }

            return new StripChartSeriesPart(newValues, trimTimestamp, false);
        }

        /// <summary>
        /// An explicit null array is rejected, while calling with no values yields an empty array
        /// and a trim-only part.
        /// </summary>
        public static StripChartSeriesPart AppendAndTrim(DateTime? trimTimestamp, params StripSeriesValue[] newValues)
        {
            if (newValues == null)
            {
                throw new ArgumentNullException(nameof(newValues));
            }

            if (!trimTimestamp.HasValue)
            {
                throw new ArgumentNullException(nameof(trimTimestamp));
            }

            return new StripChartSeriesPart(newValues, trimTimestamp, false);
        }

        public static StripChartSeriesPart Replace(IList<StripSeriesValue> newValues)
        {
            if (newValues == null)
            {
                throw new ArgumentNullException(nameof(newValues));
            }

            return new StripChartSeriesPart(newValues, null, true);
        }

        public static StripChartSeriesPart Replace(params StripSeriesValue[] newValues)
        {
            if (newValues == null)
            {
                throw new ArgumentNullException(nameof(newValues));
            }

            return new StripChartSeriesPart(newValues, null, true);
        }

        /// <summary>
        /// Uses an empty list rather than null, so consumers can read NewValues.Count without a
        /// null check.
        /// </summary>
        public static StripChartSeriesPart Trim(DateTime? trimTimestamp)
        {
            if (!trimTimestamp.HasValue)
            {
                throw new ArgumentNullException(nameof(trimTimestamp));
            }

            return new StripChartSeriesPart(new List<StripSeriesValue>(), trimTimestamp, false);
        }
    }
}

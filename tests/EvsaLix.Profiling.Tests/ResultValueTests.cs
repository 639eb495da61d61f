/*
 * Tests of the identifiers and values that results are keyed and formatted by. They cover equality
 * of result, aperture and statistic identifiers, the standard statistic names, displayable names,
 * turning values into text through a translator, sort orders and the notification of unit changes.
 * The private `Translator` and `Observer` doubles at the end stand in for a unit conversion and an
 * `IObserver` subscriber.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Results;
using EvsaLix.Results.Apertures;
using EvsaLix.Results.Translation;
using Xunit;

namespace EvsaLix.Profiling.Tests
{
    /// <summary>
    /// The result identifiers and values the displays key and format results by (EvsaLix.Results).
    /// </summary>
    public class ResultValueTests
    {
        [Fact]
        public void Result_value_identifiers_are_equal_by_result_aperture_and_statistic()
        {
            var width = new ResultIdentifier("Width");
            var full = width.ForAperture(ApertureName.Full);

            // `ApertureName.Full` compares equal to an aperture built from "Full Frame", and
            // equality goes by value, not by instance.
            Assert.True(full == new ResultIdentifier("Width").ForAperture(new ApertureName("Full Frame")));
            Assert.True(width == new ResultIdentifier("Width"));
            Assert.False(full == width.ForAperture(new ApertureName("A1")));

            var mean = full.ForStatistic(StatisticIdentifiers.Mean);
            // Adding a statistic makes an identifier unequal to the one without it, checked in
            // both directions so neither `Equals` override treats the other as a match.
            Assert.False(full.Equals(mean));
            Assert.False(mean.Equals(full));
            Assert.True(mean == full.ForStatistic((StatisticIdentifier)"Mean"));
            Assert.False(mean == full.ForStatistic(StatisticIdentifiers.Max));

            var values = new Dictionary<ResultValueIdentifier, int> { [full] = 1, [mean] = 2 };
            // A freshly built identifier finds the stored entry, so its hash code agrees with its
            // value equality.
            Assert.Equal(2, values[width.ForAperture(ApertureName.Full).ForStatistic(StatisticIdentifiers.Mean)]);
        }

        [Fact]
        public void Standard_statistics_have_unique_names_and_sample_size_among_them()
        {
            var names = StatisticIdentifiers.StandardStatistics.Select(s => s.Name).ToList();

            Assert.Equal(names.Count, names.Distinct().Count());
            Assert.Contains("SampleSize", names);
        }

        [Fact]
        public void Displayable_name_adds_the_aperture_unless_it_is_the_full_frame()
        {
            var width = new ResultIdentifier("Width");

            // With the full-frame aperture the base name is left as it is; any other aperture is
            // appended in parentheses.
            Assert.Equal("Beam width", width.ForAperture(ApertureName.Full).GetDisplayableName("Beam width"));
            Assert.Equal("Beam width (A1)", width.ForAperture(new ApertureName("A1")).GetDisplayableName("Beam width"));
        }

        [Fact]
        public void Stringifier_translates_formats_and_shows_a_missing_value_as_dashes()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The culture is pinned so "n3" gives "." as the decimal separator, and the `finally`
            // below puts the thread's culture back.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var millimeters = new Translator(v => v / 1000, "mm");

                // The translator divides by 1000: 1234.6 becomes 1.2346, and "n3" rounds that to
                // "1.235".
                Assert.Equal("1.235", ResultValueStringifier.Stringify(new NumericResultValue(1234.6), millimeters, "n3"));
                // With no translator and no format the value is written as it is.
                Assert.Equal("1234.5", ResultValueStringifier.Stringify(new NumericResultValue(1234.5), null, null));
                Assert.Equal("---", ResultValueStringifier.Stringify(null, millimeters, "n3"));
                // `Stringify` is an extension method, so it can run on a null value and gives the
                // same dashes.
                Assert.Equal("---", ((DateTimeResultValue)null).Stringify());
                Assert.Equal("text", ResultValueStringifier.Stringify(new StringResultValue("text")));
                Assert.Equal("2", ResultValueStringifier.Stringify((IResultValue)new NumericResultValue(2)));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Sort_orders_compare_by_number_and_read_from_text()
        {
            Assert.True(new SortOrder(1).CompareTo(new SortOrder(2)) < 0);
            Assert.True((SortOrder)3 == new SortOrder(3));
            Assert.True(default(SortOrder) != new SortOrder(1));
            // The converter accepts text with a leading space, " 7", and gives `SortOrder` 7.
            Assert.Equal(new SortOrder(7), new SortOrderTypeConverter().ConvertFrom(null, CultureInfo.InvariantCulture, " 7"));
        }

        [Fact]
        public void Translation_settings_give_the_current_units_then_each_change_once()
        {
            var settings = new TranslationSettings();
            var seen = new List<string>();
            using (settings.ObserveBeamWidthUnits().Subscribe(new Observer<LengthUnits>(u => seen.Add(UnitHelper.GetLengthUnitString(u)))))
            {
                settings.BeamWidthUnits = LengthUnits.Millimeters;
                settings.BeamWidthUnits = LengthUnits.Millimeters;
                settings.BeamWidthUnits = LengthUnits.Micrometers;
            }

            // The subscriber first gets the current units (micrometers), then one notice per
            // actual change. The second assignment of millimeters repeats the value and produces
            // nothing.
            Assert.Equal(new[] { "µm", "mm", "µm" }, seen);
        }

        private sealed class Translator : IResultValueTranslator
        {
            private readonly System.Func<double, double> _translate;

            public Translator(System.Func<double, double> translate, string units)
            {
                _translate = translate;
                Units = units;
            }

            public string Units { get; }

            public string DefaultFormat => "n3";

            public double Translate(double value) => _translate(value);

            /// <summary>
            /// Only forward translation is used in these tests.
            /// </summary>
            public double TranslateToBase(double value) => throw new System.NotSupportedException();
        }

        private sealed class Observer<T> : System.IObserver<T>
        {
            private readonly System.Action<T> _onNext;

            public Observer(System.Action<T> onNext) => _onNext = onNext;

            public void OnNext(T value) => _onNext(value);

            /// <summary>
            /// Rethrows, so an error on the observed stream fails the test instead of being
            /// swallowed.
            /// </summary>
            public void OnError(System.Exception error) => throw error;

            public void OnCompleted()
            {
            }
        }
    }
}

/*
 * Checks BeamPeek's results-panel filter and its unit translation provider. The first test passes
 * nine result definitions through FilterResult, TransformResult and SortResults, in that order. It
 * expects seven to survive, ordered first by group and then by result within the group. The second
 * test changes the shared TranslationSettings inside a UI rig and expects translators that were
 * already fetched to report the new units and values.
 */
using System.Collections.Generic;
using System.Linq;
using EvsaLix.Results;
using EvsaLix.Results.Translation;
using EvsaLix.UI.Results;
using Fenreria.Interfaces.ResultEngine;
using Xunit;

namespace BeamPeek.UI.Tests
{
    /// <summary>
    /// BeamPeek's rules for the results panel: which results it shows, in which groups and order,
    /// and which unit translator each result type takes.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Every name field of the definition is set to the given name, so each test case differs
        /// only by name and result type.
        /// </summary>
        private static ResultDefinition Definition(string name, ResultType type = ResultType.Double) =>
            new ResultDefinition(new ResultIdentifier(name), type, name, string.Empty, name, true, false, null);

        [Fact]
        public void Only_BeamPeeks_results_pass_grouped_and_ranked_by_group_then_result()
        {
            var filter = new BeamPeekResultsFilter();
            // Two of these names, centroidX and peak, are absent from the expected output, so the
            // filter must drop them.
            var all = new[] { "bpk", "OpticalAxisX", "d4Sigma", "centroidX", "w02", "zlocation", "FocalPlaneOffset", "z02", "peak" }
                .Select(n => Definition(n))
                .ToList();

            // FilterResult returns true for a result that should be dropped, hence the negation.
            // The cast on the next line expects TransformResult to return a
            // GroupedResultDefinition for every kept result.
            var kept = all.Where(d => !filter.FilterResult(d)).Select(filter.TransformResult).ToList();
            var sorted = filter.SortResults(kept).Cast<GroupedResultDefinition>().ToList();

            // The input listed OpticalAxisX before d4Sigma, so this order comes from the sort and
            // not from the input. Groups come first, and results are ranked inside each group.
            Assert.Equal(new[] { "d4Sigma", "zlocation", "w02", "z02", "bpk", "OpticalAxisX", "FocalPlaneOffset" }, sorted.Select(d => d.Identifier.Name));
            Assert.Equal(new[] { "Frame (Quantitative)", "Frame (Quantitative)", "laser", "laser", "laser", "Hardware", "Hardware" }, sorted.Select(d => d.Group));
            // The default-enabled check is a separate static rule keyed by name, and it holds for
            // names outside the nine tested here, such as Ellipticity.
            Assert.True(BeamPeekResultsFilter.IsEnabledByDefault("w02"));
            Assert.False(BeamPeekResultsFilter.IsEnabledByDefault("Ellipticity"));
        }

        [Fact]
        public void Each_result_type_is_translated_into_the_units_chosen()
        {
            // Disposing the rig at the end releases everything it built.
            using (var rig = new BeamPeekUIRig())
            {
                var provider = rig.Get<ITranslationProvider>();
                var settings = rig.Get<TranslationSettings>();

                // The same translator object is kept across the settings change, so it must read
                // the units live and not as a snapshot. With micrometres as the base unit, 1500 µm
                // stays 1500 and becomes 1.5 once millimetres are chosen.
                var length = provider.GetTranslator(ResultType.Diameter);
                Assert.Equal("µm", length.Units);
                Assert.Equal(1500, length.Translate(1500), 6);
                settings.BeamWidthUnits = LengthUnits.Millimeters;
                Assert.Equal("mm", length.Units);
                Assert.Equal(1.5, length.Translate(1500), 6);

                var energy = provider.GetTranslator(ResultType.Energy);
                var power = provider.GetTranslator(ResultType.Power);
                Assert.Equal("J", energy.Units);
                Assert.Equal("W", power.Units);
                // Energy follows PowerUnits as well, so J turns into mJ. For power, 0.002 W
                // translates to 2 mW, and TranslateToBase maps 2 back to 0.002.
                settings.PowerUnits = PowerUnits.Milliwatts;
                Assert.Equal("mJ", energy.Units);
                Assert.Equal("mW", power.Units);
                Assert.Equal(2, power.Translate(0.002), 6);
                Assert.Equal(0.002, power.TranslateToBase(2), 6);
                Assert.Equal("mJ/cm²", provider.GetTranslator(ResultType.PowerDensity).Units);
                Assert.Equal("%", provider.GetTranslator(ResultType.Percent).Units);
                // A plain Double has no translator, and the provider throws instead of returning
                // null.
                Assert.Throws<System.ArgumentOutOfRangeException>(() => provider.GetTranslator(ResultType.Double));
            }
        }
    }
}

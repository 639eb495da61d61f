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
        private static ResultDefinition Definition(string name, ResultType type = ResultType.Double) =>
            new ResultDefinition(new ResultIdentifier(name), type, name, string.Empty, name, true, false, null);

        [Fact]
        public void Only_BeamPeeks_results_pass_grouped_and_ranked_by_group_then_result()
        {
            var filter = new BeamPeekResultsFilter();
            var all = new[] { "bpk", "OpticalAxisX", "d4Sigma", "centroidX", "w02", "zlocation", "FocalPlaneOffset", "z02", "peak" }
                .Select(n => Definition(n))
                .ToList();

            var kept = all.Where(d => !filter.FilterResult(d)).Select(filter.TransformResult).ToList();
            var sorted = filter.SortResults(kept).Cast<GroupedResultDefinition>().ToList();

            Assert.Equal(new[] { "d4Sigma", "zlocation", "w02", "z02", "bpk", "OpticalAxisX", "FocalPlaneOffset" }, sorted.Select(d => d.Identifier.Name));
            Assert.Equal(new[] { "Frame (Quantitative)", "Frame (Quantitative)", "laser", "laser", "laser", "Hardware", "Hardware" }, sorted.Select(d => d.Group));
            Assert.True(BeamPeekResultsFilter.IsEnabledByDefault("w02"));
            Assert.False(BeamPeekResultsFilter.IsEnabledByDefault("Ellipticity"));
        }
    }
}

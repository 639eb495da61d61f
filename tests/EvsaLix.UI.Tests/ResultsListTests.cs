/*
 * Tests for the results list view models: the result rows and groups, the statistic columns, and
 * the result picker's group toggle. Each row comes from the Row helper, which ties a ResultDisplay
 * to a TestListener carrying a fixed value, so a test can check both what the row shows and what
 * the listener was told. Enabled lists and tri-state flags update asynchronously, so tests poll
 * them with Eventually.True before asserting.
 */
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using EvsaLix.Extensions.ValueTypes;
using EvsaLix.Results;
using EvsaLix.Results.Apertures;
using EvsaLix.UI.Results;
using Xunit;

namespace EvsaLix.UI.Tests
{
    // ResultDisplayCollection (persisted state) and the result picker built on it read SPResource in
    // their constructors; its ResourceManager reads the assembly's attributes, among them WPF's
    // ThemeInfo (PresentationFramework), so they cannot run on Mono.
    public class ResultsListTests
    {
        /// <summary>
        /// Returns the listener along with the row so tests can read what the row passed to it,
        /// such as IsEnabled and Format. The explicit sort order, not creation order, decides where
        /// the row sits in a group.
        /// </summary>
        private static (ResultDisplay Row, TestListener Listener) Row(string name, int sortOrder, double value)
        {
            // The row's identifier is bound to the full aperture, while the definition below takes
            // only the aperture-free ResultIdentifier part.
            var id = new ResultIdentifier(name).ForAperture(ApertureName.Full);
            var definition = new ResultDefinition(id.ResultIdentifier, ResultType.Double, name, "", "", true, false, null);
            var row = new ResultDisplay(new ResultDisplayInfo(definition, name, ""), id) { SortOrder = new SortOrder(sortOrder) };
            var listener = new TestListener(id, value);
            // Attaches the row to its value source; without it the row has no value or format
            // target.
            row.SetValueListener(listener);
            return (row, listener);
        }

        [Fact]
        public async Task AGroupListsItsEnabledResultsInSortOrderWithTheirFormattedValues()
        {
            // Width is created first but given sort order 2, so the group must reorder it after
            // Power (1).
            var width = Row("Width", 2, 1234.5678);
            var power = Row("Power", 1, 0.25);
            var group = new ResultGroup(new ResultGroupDisplayInfo("Beam", "Beam"), width.Row, power.Row);
            // With two decimal places, 1234.5678 is expected to show as "1,234.57", with a group
            // separator and rounding up.
            width.Row.PreferredFormat = new ResultDisplayFormat(2, ResultValueNotation.Decimal);

            // After sorting, index 1 is Width, so this enables Width through its command while
            // Power is enabled directly, covering both routes.
            await ((ResultDisplay)group.AllResults[1]).ToggleCommand.Execute();
            power.Row.Enable();

            Assert.Equal(new[] { "Power", "Width" }, group.AllResults.Select(r => r.Identifier.ResultIdentifier.Name));
            // Checked only once both enables have reached the group.
            Eventually.True(() => group.EnabledResults.Count == 2);
            Assert.Equal(new[] { "Power", "Width" }, group.EnabledResults.Select(r => r.Identifier.ResultIdentifier.Name));
            Assert.True(width.Listener.IsEnabled);
            Assert.Equal("1,234.57", width.Row.Value.Value);
            Assert.Equal("mm", width.Row.Units);

            // Switched off, a row drops out and shows "---" without units.
            width.Row.Disable();
            Eventually.True(() => group.EnabledResults.Count == 1);
            Assert.Equal("---", width.Row.Value.Value);
            Assert.Equal("", width.Row.Units);
        }

        [Fact]
        public async Task AllEnabledIsTrueFalseOrMixedOverTheVisibleResultsAndToggleAllFollowsIt()
        {
            var rows = new[] { Row("A", 1, 1).Row, Row("B", 2, 2).Row, Row("C", 3, 3).Row };
            var group = new ResultGroup(new ResultGroupDisplayInfo("G", "G"), rows);
            // No row is enabled yet, so the flag is false rather than null.
            Assert.False(group.AreAllResultsEnabled);

            rows[0].Enable();
            // One of three visible rows enabled makes the state mixed (null).
            Eventually.True(() => group.AreAllResultsEnabled == null);

            // A hidden result is not weighed.
            rows[1].IsVisible = false;
            rows[2].Enable();
            // With B hidden, A and C are the only visible rows and both are on, so the flag reads
            // true.
            Eventually.True(() => group.AreAllResultsEnabled == true);

            // From mixed, toggle all enables every result (hidden ones too); from all, it disables them.
            rows[1].IsVisible = true;
            // B is visible again but still off, which makes the state mixed once more.
            Eventually.True(() => group.AreAllResultsEnabled == null);
            await group.ToggleAllResultsCommand.Execute();
            Assert.All(rows, r => Assert.True(r.IsEnabled));
            Eventually.True(() => group.AreAllResultsEnabled == true);
            await group.ToggleAllResultsCommand.Execute();
            Assert.All(rows, r => Assert.False(r.IsEnabled));
            Eventually.True(() => group.AreAllResultsEnabled == false);

            // A result that may not be toggled keeps its state.
            rows[0].AllowToggle = false;
            // All rows are off, so toggle all would turn them on, but rows[0] is left alone.
            await group.ToggleAllResultsCommand.Execute();
            Assert.False(rows[0].IsEnabled);
        }

        [Fact]
        public void FormatsGiveDecimalPlacesOrScientificNotationAndAnOverrideWins()
        {
            var decimals = new ResultDisplayFormat(3, ResultValueNotation.Decimal);
            var scientific = new ResultDisplayFormat(2, ResultValueNotation.Scientific);
            // Decimal notation uses "n" with the place count, giving grouped digits, and "F0" for
            // integers; scientific notation uses the same mantissa pattern for both.
            Assert.Equal(("n3", "F0"), (decimals.FormatString, decimals.IntegerFormatString));
            Assert.Equal(("0.00e+00", "0.00e+00"), (scientific.FormatString, scientific.IntegerFormatString));
            Assert.Equal("12,345.679", 12345.6789.ToString(decimals.FormatString, CultureInfo.InvariantCulture));
            // 12345.6789 with two mantissa decimals rounds to 1.23 times ten to the fourth.
            Assert.Equal("1.23e+04", 12345.6789.ToString(scientific.FormatString, CultureInfo.InvariantCulture));
            // Formats compare by value, so a separately built equal format matches.
            Assert.Equal(new ResultDisplayFormat(2, ResultValueNotation.Scientific), scientific);

            var (row, listener) = Row("Power", 1, 12345.6789);
            row.Enable();
            row.PreferredFormat = decimals;
            // The override takes precedence over the preferred format while it is set.
            row.OverrideFormat = scientific;
            Assert.Equal("1.23e+04", row.Value.Value);
            row.OverrideFormat = null;
            Assert.Equal("12,345.679", row.Value.Value);
            // The listener receives the preferred format string, not the override.
            Assert.Equal("n3", listener.Format);
        }

        /// <summary>
        /// Only statistic display info is used here; the result and group lookups return null
        /// tasks.
        /// </summary>
        private sealed class StatisticNames : IResultDisplayInfoProvider
        {
            public Task<ResultDisplayInfo> GetResultDisplayInfo(ResultIdentifier resultIdentifier, ApertureName apertureName) => null;
            public Task<ResultGroupDisplayInfo> GetGroupDisplayInfo(ResultIdentifier resultIdentifier) => null;

            // Listed in reverse of the standard order, so the columns must be sorted.
            public Task<StatisticDisplayInfo> GetStatisticDisplayInfo(StatisticIdentifier statistic) => Task.FromResult(
                new StatisticDisplayInfo(statistic, statistic.Name + " value", new SortOrder(-StatisticIdentifiers.StandardStatistics.ToList().IndexOf(statistic))));
        }

        [Fact]
        public void StatisticColumnsAreBuiltOnActivationInSortOrderAndShownWhenEnabled()
        {
            var columns = new StatisticColumnsViewModel(new StatisticNames());
            // Columns are built only after activation, hence the poll below.
            columns.Activator.Activate();

            Eventually.True(() => columns.Statistics.Count == 5);
            // The provider gives each statistic the negative of its index in the standard list, so
            // ascending sort order reverses that list.
            Assert.Equal(new[] { "SampleSize", "StdDev", "Mean", "Max", "Min" }, columns.Statistics.Select(c => c.Id));
            // Field is a binding path built from the statistic's name; the header comes from the
            // provider.
            Assert.Equal(("[Mean].Value", "Mean value"), (columns.Statistics[2].Field, columns.Statistics[2].Header));
            Assert.Empty(columns.EnabledStatistics);

            columns.EnableStatistic(StatisticIdentifiers.Max);
            columns.EnableStatistic(StatisticIdentifiers.Min);
            // Enabled columns keep their sort order, so Max comes before Min.
            Assert.Equal(new[] { "Max", "Min" }, columns.EnabledStatistics.Select(c => c.Id));
            columns.DisableStatistic(StatisticIdentifiers.Max);
            Assert.Equal("Min", Assert.Single(columns.EnabledStatistics).Id);
            // Enabled again after Min, Max still comes first by its sort order.
            columns.EnableStatistic(StatisticIdentifiers.Max);
            Assert.Equal(new[] { "Max", "Min" }, columns.EnabledStatistics.Select(c => c.Id));
        }

        [Fact]
        public void APickerGroupShowsEachResultAsTheListingHasItAndStatesOnMixedOrOff()
        {
            // The listing covers only the full aperture and no statistics.
            var listing = new FilteredResultsListing(new[] { ApertureName.Full }, new StatisticIdentifier[0]);
            var group = new ResultIdentifierSelectionViewModel.ResultGroupToggleViewModel(new ResultGroupDisplayInfo("G", "G"), listing);
            // Only the display infos are needed; the rows and listeners are discarded.
            var (a, b, c) = (Row("A", 1, 1).Row.DisplayInfo, Row("B", 2, 2).Row.DisplayInfo, Row("C", 3, 3).Row.DisplayInfo);
            // Each result is enabled in the listing before its toggle is added, so the toggle
            // starts in the listing's state.
            listing.EnableResult(a.ResultDefinition.Identifier);
            group.AddResult(a, listing);
            listing.EnableResult(b.ResultDefinition.Identifier);
            group.AddResult(b, listing);
            // Switched off again before its toggle is added, as while the picker awaits its display info.
            listing.EnableResult(c.ResultDefinition.Identifier);
            listing.DisableResult(c.ResultDefinition.Identifier);
            group.AddResult(c, listing);

            // C's toggle is still added even though its result is off.
            Eventually.True(() => group.Results.Count == 3);
            Assert.Equal("C", group.Results.Single(t => !t.IsEnabled).DisplayInfo.ResultDefinition.Identifier.Name);
            Eventually.True(() => group.AreAllResultsEnabled == null);
            listing.DisableResult(a.ResultDefinition.Identifier);
            listing.DisableResult(b.ResultDefinition.Identifier);
            // With every result off the state is false, and the toggles remain in the group.
            Eventually.True(() => group.AreAllResultsEnabled == false);
            Assert.Equal(3, group.Results.Count);
        }
    }
}

/*
 * Tests ProfileDisplayAdapter through RowCut, which profiles one row of the beam frame at a
 * movable cursor row, using the shared Translations and a subject whose OnNext signals that
 * results are ready. xUnit builds a new test class object for each test, so each test gets its own
 * translation settings and subject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using EvsaLix.Results.Translation;
using EvsaLix.UI.Adapters;
using Xunit;

namespace EvsaLix.UI.Tests.Display
{
    public class ProfileTests
    {
        private readonly Translations _translations = new Translations();
        private readonly Subject<Unit> _resultsReady = new Subject<Unit>();

        [Fact]
        public async Task A_row_cut_through_the_beam_follows_the_cursor_with_its_location_in_units()
        {
            var adapter = new RowCut(_translations, _resultsReady);
            var seen = new List<(double location, double peak)>();
            adapter.ProfileChange.Subscribe(_ => seen.Add((adapter.TranslatedLocation, adapter.GetProfile().ToArray().Max(v => v.Intensity))));

            // Enabling draws the first profile at row 20: location 20 × 0.005 = 0.1 mm, with a
            // peak of 4000.
            await adapter.Enable();
            adapter.Row = 26;
            // Moving the row rebuilds nothing by itself; the results signal builds the row-26
            // profile at 26 × 0.005 = 0.13 mm, whose peak at x = 40 is round(4000 · e^−0.5).
            _resultsReady.OnNext(Unit.Default);

            var profile = adapter.GetProfile().ToArray();
            Assert.Equal(Enumerable.Range(0, Beam.Width).Select(x => (double)x), profile.Select(v => v.Position));
            Assert.Equal(40, profile.OrderByDescending(v => v.Intensity).First().Position);
            Assert.Equal(new[] { (0.1, 4000.0), (0.13, Math.Round(4000 * Math.Exp(-0.5))) }, seen.Select(s => (Math.Round(s.location, 9), s.peak)));
            // Location stays in pixels; only TranslatedLocation is scaled.
            Assert.Equal((26.0, "mm"), (adapter.Location, adapter.LocationUnits));
        }

        [Fact]
        public async Task A_unit_change_rebuilds_the_profile_only_while_enabled()
        {
            var adapter = new RowCut(_translations, _resultsReady);
            var rebuilds = 0;
            adapter.ProfileChange.Subscribe(_ => rebuilds++);

            _translations.Settings.DistanceUnits = LengthUnits.Meters;
            // Before Enable, a unit change updates the unit name but rebuilds nothing.
            Assert.Equal((0, "m"), (rebuilds, adapter.LocationUnits));

            await adapter.Enable();
            _translations.Settings.PowerUnits = PowerUnits.Milliwatts;
            _translations.Settings.BeamWidthUnits = LengthUnits.Millimeters;
            // One rebuild from Enable plus one for each of the two unit changes makes 3.
            Assert.Equal((3, "mW", "mm"), (rebuilds, adapter.PowerUnits, adapter.BeamWidthUnits));

            await adapter.Disable();
            _translations.Settings.DistanceUnits = LengthUnits.Inches;
            // After Disable, the units still follow the settings, but nothing is rebuilt.
            Assert.Equal((3, "in"), (rebuilds, adapter.LocationUnits));
        }

        /// <summary>
        /// The horizontal profile through the beam frame at the cursor's row.
        /// </summary>
        private sealed class RowCut : ProfileDisplayAdapter
        {
            private readonly int[] _pixels = Beam.Pixels();

            public RowCut(ITranslationProvider translationProvider, IObservable<Unit> resultsReady) : base(translationProvider, resultsReady) { }

            public int Row = 20;

            public override string Name => "Row";

            protected override (Point cursor, double angle) GetCursorInfo() => (new Point(40, Row), 0);

            protected override double GetCursorLocation(Point cursorPoint, double angle) => cursorPoint.Y;

            /// <summary>
            /// Reads the whole row at the cursor's Y, pairing positions 0 to 63 with their counts.
            /// </summary>
            protected override ProfileValue[] CreateProfile(Point cursorPoint, double angle) =>
                Enumerable.Range(0, Beam.Width).Select(x => new ProfileValue(x, _pixels[(int)cursorPoint.Y * Beam.Width + x])).ToArray();
        }
    }
}

/*
 * Draws one fixed line on a LightningChart XY view at a position on the first X axis and keeps it
 * in step with a ProfileSeriesFixedLine's color, thickness, visibility and location.
 * ConfigureChart builds the cursor, copies the line's current values, subscribes to its
 * PropertyChanged and adds the cursor to the chart. It registers teardown with this updater so
 * that disposing it unsubscribes, removes the cursor from the view and disposes it. Later property
 * changes are applied through UseChart, while UpdateBoundItems copies all four values at once.
 */
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Windows.Media;
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.Views.ViewXY;
using EvsaLix.Extensions;
using EvsaLix.UI.Charts;

namespace EvsaLix.UI.ProfileDisplay
{
    internal sealed class FixedLineLightningChartVisualUpdater : LightningChartVisualUpdater
    {
        private readonly ProfileSeriesFixedLine _fixedLine;
        private LineSeriesCursor _cursor;

        public FixedLineLightningChartVisualUpdater(LightningChart chart, ProfileSeriesFixedLine fixedLine)
            : base(chart)
        {
            _fixedLine = fixedLine;
        }

        protected override void ConfigureChart(LightningChart chart)
        {
            base.ConfigureChart(chart);

            _cursor = new LineSeriesCursor(chart.ViewXY, chart.ViewXY.XAxes[0])
            {
                Style = CursorStyle.LineCursor
            };

            // The count is read before this cursor is added below, so with zero or one existing
            // cursors the line is Solid, and with two or more it is DashDot.
            _cursor.LineStyle.Pattern = chart.ViewXY.LineSeriesCursors.Count > 1 ? LinePattern.DashDot: LinePattern.Solid;
            _cursor.LineStyle.Color = _fixedLine.Color;
            _cursor.LineStyle.Width = _fixedLine.Thickness;

            // The line is display only: it cannot be dragged or clicked, and with snapping off it
            // stays exactly at Location instead of moving to a data point.
            _cursor.AllowDragging = false;
            _cursor.SnapToPoints = false;
            _cursor.AllowUserInteraction = false;
            _cursor.Visible = _fixedLine.IsVisible;
            _cursor.ValueAtXAxis = _fixedLine.Location;

            // The handler reads _cursor, so it is subscribed only after _cursor has been assigned
            // above.
            _fixedLine.PropertyChanged += OnPropertyChanged;

            chart.ViewXY.LineSeriesCursors.Add(_cursor);

            Disposable.Create(() => _fixedLine.PropertyChanged -= OnPropertyChanged)
                .DisposeWith(this);

            Disposable.Create(() => chart.ViewXY.LineSeriesCursors.Remove(_cursor))
                .DisposeWith(this);

            Disposable.Create(() => _cursor.Dispose())
                .DisposeWith(this);

            // A local function gives one delegate instance that the unsubscribe registered above
            // can remove; property names other than these four are ignored.
            void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
            {
                switch (args.PropertyName)
                {
                    case nameof(_fixedLine.Color):
                        UseChart(_ => _cursor.LineStyle.Color = _fixedLine.Color);
                        break;
                    case nameof(_fixedLine.Thickness):
                        UseChart(_ => _cursor.LineStyle.Width = _fixedLine.Thickness);
                        break;
                    case nameof(_fixedLine.IsVisible):
                        UseChart(_ => _cursor.Visible = _fixedLine.IsVisible);
                        break;
                    case nameof(_fixedLine.Location):
                        UseChart(_ => _cursor.ValueAtXAxis = _fixedLine.Location);
                        break;
                }
            }
        }

        /// <summary>
        /// Requires ConfigureChart to have run, since _cursor is only assigned there; unlike the
        /// change handler, it writes to the cursor directly and not through UseChart.
        /// </summary>
        public void UpdateBoundItems()
        {
            _cursor.LineStyle.Color = _fixedLine.Color;
            _cursor.LineStyle.Width = _fixedLine.Thickness;
            _cursor.Visible = _fixedLine.IsVisible;
            _cursor.ValueAtXAxis = _fixedLine.Location;
        }
    }
}

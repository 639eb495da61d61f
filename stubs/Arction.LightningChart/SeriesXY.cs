// Stands in for Arction LightningChart for WPF: the XY point-line series. It keeps its points and
// line style; nothing is drawn.
using System;
using System.Linq;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.Views.ViewXY;

namespace Arction.Wpf.Charting.SeriesXY
{
    public struct SeriesPoint
    {
        public SeriesPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    public class PointLineSeries : IDisposable
    {
        public PointLineSeries(ViewXY view, AxisX axisX, AxisY axisY)
        {
            View = view;
            AxisX = axisX;
            AxisY = axisY;
        }

        public LineStyle LineStyle { get; } = new LineStyle();

        public bool AllowUserInteraction { get; set; } = true;

        public bool ShowInLegendBox { get; set; } = true;

        public bool Visible { get; set; } = true;

        public bool LineVisible { get; set; } = true;

        public bool PointsVisible { get; set; } = true;

        public SeriesPoint[] Points { get; set; } = new SeriesPoint[0];

        public int PointCount => Points?.Length ?? 0;

        internal ViewXY View { get; }

        internal AxisX AxisX { get; }

        internal AxisY AxisY { get; }

        /// <summary>Replaces the points with (x[i], y[i]), as many as the shorter array holds.</summary>
        public void SetValues(double[] xValues, double[] yValues)
        {
            var count = Math.Min(xValues.Length, yValues.Length);
            var points = new SeriesPoint[count];

            for (var i = 0; i < count; i++)
            {
                points[i] = new SeriesPoint(xValues[i], yValues[i]);
            }

            Points = points;
        }

        /// <summary>Appends the points (the chart redraws anyway, so the flag changes nothing).</summary>
        public void AddPoints(SeriesPoint[] points, bool invalidateChart)
        {
            Points = (Points ?? new SeriesPoint[0]).Concat(points).ToArray();
        }

        /// <summary>Drops the points whose X is below x.</summary>
        public void DeletePointsBeforeX(double x)
        {
            Points = (Points ?? new SeriesPoint[0]).Where(p => p.X >= x).ToArray();
        }

        /// <summary>Tells the chart the points changed in place; nothing to redraw here.</summary>
        public void InvalidateData()
        {
        }

        public void Dispose()
        {
        }
    }
}

/*
 * Chart surface contract: raises events when its margin, screen area, data bounds or visible
 * bounds change, and maps between chart values and screen coordinates in both directions through
 * GetCoordinatesForValue and GetValueForCoordinates.
 */
using System;
using System.Windows;

namespace EvsaLix.UI.Charts
{
    public interface IChartControl
    {
        event EventHandler<ChartMarginEventArgs> ChartMarginChanged;
        event EventHandler<ChartScreenAreaEventArgs> ChartScreenAreaChanged;
        event EventHandler<ChartBoundsEventArgs> ChartDataBoundsChanged;
        ChartBounds ChartDataBounds { get; }
        event  EventHandler<ChartBoundsEventArgs> ChartVisibleBoundsChanged;
        ChartBounds ChartVisibleBounds { get; }
        Thickness ChartMargin { get; }
        Rect ChartScreenArea { get; }
        Point GetCoordinatesForValue(ChartValue value);
        ChartValue GetValueForCoordinates(Point coordinates);
    }
}

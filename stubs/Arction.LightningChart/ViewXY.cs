// Stands in for Arction LightningChart for WPF: the XY view, its line cursors and its zoom/pan
// event arguments. The view keeps its axes (one X and one Y to start with), series, cursors and
// options. The stand-in takes no mouse input, so Zoomed, Panned, BeforeZooming, BeforePanning
// and MarginsChanged (margins stay 0) are never raised.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.SeriesXY;

namespace Arction.Wpf.Charting.Views
{
    public class LegendBox
    {
        public bool Visible { get; set; } = true;
    }
}

namespace Arction.Wpf.Charting.Views.ViewXY
{
    public class ViewXY
    {
        internal ViewXY(LightningChart chart)
        {
            Chart = chart;
            XAxes = new List<AxisX> { new AxisX(this) };
            YAxes = new List<AxisY> { new AxisY(this) };
        }

        public BackgroundFill GraphBackground { get; } = new BackgroundFill();

        public List<LegendBox> LegendBoxes { get; } = new List<LegendBox> { new LegendBox() };

        public List<AxisX> XAxes { get; }

        public List<AxisY> YAxes { get; }

        public ViewBorder Border { get; } = new ViewBorder();

        public List<PointLineSeries> PointLineSeries { get; } = new List<PointLineSeries>();

        public List<LineSeriesCursor> LineSeriesCursors { get; } = new List<LineSeriesCursor>();

        public ZoomPanOptionsXY ZoomPanOptions { get; } = new ZoomPanOptionsXY();

        public AxisLayoutOptions AxisLayout { get; } = new AxisLayoutOptions();

        internal LightningChart Chart { get; }

        public event EventHandler<ZoomedXYEventArgs> Zoomed;

        public event EventHandler<PannedXYEventArgs> Panned;

        public event EventHandler<BeforeZoomingXYEventArgs> BeforeZooming;

        public event EventHandler<BeforePanningXYEventArgs> BeforePanning;

        public event EventHandler<MarginsChangedEventArgs> MarginsChanged;
    }

    public class ViewBorder
    {
        public Color Color { get; set; } = Colors.Gray;
    }

    public class ZoomPanOptionsXY
    {
        public UserInteractiveDeviceButtonAction DevicePrimaryButtonAction { get; set; }

        public UserInteractiveDeviceButtonAction DeviceSecondaryButtonAction { get; set; }

        public WheelZooming WheelZooming { get; set; }

        public bool CtrlEnabled { get; set; } = true;

        public bool AltEnabled { get; set; } = true;
    }

    public class AxisLayoutOptions
    {
        public bool XAxisTitleAutoPlacement { get; set; }

        public bool YAxisTitleAutoPlacement { get; set; }

        public bool AutoAdjustMargins { get; set; }

        public XYAxisGridStrips AxisGridStrips { get; set; }
    }

    /// <summary>A vertical line at a value of an X axis.</summary>
    public class LineSeriesCursor : IDisposable
    {
        public LineSeriesCursor(ViewXY view, AxisX axisX)
        {
            View = view;
            AxisX = axisX;
        }

        public CursorStyle Style { get; set; }

        public LineStyle LineStyle { get; } = new LineStyle();

        public bool AllowDragging { get; set; } = true;

        public bool SnapToPoints { get; set; } = true;

        public bool AllowUserInteraction { get; set; } = true;

        public bool Visible { get; set; } = true;

        public double ValueAtXAxis { get; set; }

        internal ViewXY View { get; }

        internal AxisX AxisX { get; }

        /// <summary>
        /// Disposing a cursor does nothing in this stub and leaves it in the view's
        /// LineSeriesCursors.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>An X range after a zoom or pan.</summary>
    public struct RangeInfo
    {
        public double CurrentMin { get; set; }

        public double CurrentMax { get; set; }
    }

    /// <summary>The X range a pan is about to move to.</summary>
    public struct PanRangeInfo
    {
        public double NewMin { get; set; }

        public double NewMax { get; set; }
    }

    public class ZoomedXYEventArgs : EventArgs
    {
        public List<RangeInfo> XRanges { get; } = new List<RangeInfo>();

        public bool CancelRendering { get; set; }
    }

    public class PannedXYEventArgs : EventArgs
    {
        public List<RangeInfo> XRanges { get; } = new List<RangeInfo>();
    }

    public class BeforeZoomingXYEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class BeforePanningXYEventArgs : EventArgs
    {
        public List<PanRangeInfo> XRanges { get; } = new List<PanRangeInfo>();

        public bool Cancel { get; set; }
    }

    public class MarginsChangedEventArgs : EventArgs
    {
        public int NewMarginLeft { get; set; }

        public int NewMarginTop { get; set; }

        public int NewMarginRight { get; set; }

        public int NewMarginBottom { get; set; }
    }
}

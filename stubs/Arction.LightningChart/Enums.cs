// Stands in for Arction LightningChart for WPF: the enumerations 010 and 011 name, with the
// values they use.
namespace Arction.Wpf.Charting
{
    /// <summary>When the chart redraws.</summary>
    public enum ChartUpdateTypes
    {
        Live,
        UpdateOnEvent,
        Manual
    }

    public enum FontsRenderingQuality
    {
        OutlineClearType
    }

    /// <summary>The severity of a chart message, lowest first.</summary>
    public enum MessageSeverity
    {
        Verbose,
        Info,
        Warning,
        Error,
        Critical,
        FatalError
    }

    public enum MessageType
    {
        Info
    }

    public enum TargetImageFormat
    {
        Png
    }

    /// <summary>The rendering device of a chart; the stand-in has only its blank one.</summary>
    public enum RendererDeviceType
    {
        Blank
    }

    public enum GradientFill
    {
        Solid
    }

    public enum LineAntialias
    {
        Normal
    }

    public enum LinePattern
    {
        Solid,
        DashDot
    }

    public enum LineOptimization
    {
        Quality
    }

    public enum TextShadowStyle
    {
        None
    }

    public enum Highlight
    {
        Off
    }

    public enum ChartTitleAlignment
    {
        Center
    }

    /// <summary>Which view the chart shows; the XY view is shown until told otherwise.</summary>
    public enum ActiveView
    {
        ViewXY,
        View3D
    }

    public enum Axis3DBinding
    {
        Primary
    }

    public enum SurfaceFillStyle
    {
        FromSurfacePoints
    }

    public enum SurfaceWireframeType3D
    {
        None
    }

    public enum ContourLineType3D
    {
        None
    }

    public enum PredefinedCamera
    {
        Isometric_YRight
    }

    public enum ZoomArea3D
    {
        Data
    }

    public enum AxisXLocation3D
    {
        Bottom,
        Top
    }

    public enum AxisYLocation3D
    {
        Left,
        Bottom,
        FrontTop
    }

    public enum AxisZLocation3D
    {
        Left,
        FrontLeft
    }

    public enum CursorStyle
    {
        LineCursor
    }

    public enum UserInteractiveDeviceButtonAction
    {
        LPan,
        Zoom
    }

    public enum WheelZooming
    {
        Default
    }

    public enum XYAxisGridStrips
    {
        Both
    }

    /// <summary>Whether an axis shows numbers or times (seconds from its date origin).</summary>
    public enum AxisValueType
    {
        Number,
        DateTime
    }

    public enum ScaleType
    {
        Linear,
        Logarithmic
    }
}

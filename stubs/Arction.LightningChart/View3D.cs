// Stands in for Arction LightningChart for WPF: the 3D view, its camera, walls and lights. The
// view keeps its axes, series, dimensions and options. The camera looks at the centre of the
// view box from a fixed distance, turned by its rotations; changing them raises
// CameraViewChanged. Nothing is drawn, so ZoomToFit has nothing to fit.
using System;
using System.Collections.Generic;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.Series3D;

namespace Arction.Wpf.Charting.Views.View3D
{
    public delegate void CameraViewChangedHandler(Camera3D newCameraViewPoint, View3D view, LightningChart chart);

    public class View3D
    {
        internal View3D(LightningChart chart)
        {
            Chart = chart;
            Camera = new Camera3D(this);
        }

        public Camera3D Camera { get; }

        public ZoomPanOptions3D ZoomPanOptions { get; } = new ZoomPanOptions3D();

        public bool AutoSizeMargins { get; set; }

        public LegendBox LegendBox { get; } = new LegendBox();

        public List<SurfaceMeshSeries3D> SurfaceMeshSeries3D { get; set; } = new List<SurfaceMeshSeries3D>();

        public List<PointLineSeries3D> PointLineSeries3D { get; } = new List<PointLineSeries3D>();

        public List<Light3D> Lights { get; } = new List<Light3D> { new Light3D() };

        public Dimensions3D Dimensions { get; } = new Dimensions3D();

        public AxisX3D XAxisPrimary3D { get; } = new AxisX3D();

        public AxisY3D YAxisPrimary3D { get; } = new AxisY3D();

        public AxisZ3D ZAxisPrimary3D { get; } = new AxisZ3D();

        public AxisX3D XAxisSecondary3D { get; } = new AxisX3D();

        public AxisY3D YAxisSecondary3D { get; } = new AxisY3D();

        public AxisZ3D ZAxisSecondary3D { get; } = new AxisZ3D();

        public Wall3D WallOnBack { get; } = new Wall3D();

        public Wall3D WallOnBottom { get; } = new Wall3D();

        public Wall3D WallOnFront { get; } = new Wall3D();

        public Wall3D WallOnLeft { get; } = new Wall3D();

        public Wall3D WallOnRight { get; } = new Wall3D();

        public Wall3D WallOnTop { get; } = new Wall3D();

        internal LightningChart Chart { get; }

        public event CameraViewChangedHandler CameraViewChanged;

        public void ZoomToFit(ZoomArea3D area)
        {
        }

        /// <summary>
        /// Where a series value lies in the world: the view box (Dimensions) centred on the origin,
        /// each value placed by the range of its axis.
        /// </summary>
        public PointDouble3D ConvertSeriesValueTo3DWorldCoord(Series3DBase series, double x, double y, double z)
        {
            // The series argument is ignored here and the primary X, Y and Z axes are always used,
            // unlike LightningChart, which places a value by the axes that series is bound to.
            return new PointDouble3D(
                ToWorld(XAxisPrimary3D, x, Dimensions.Width),
                ToWorld(YAxisPrimary3D, y, Dimensions.Height),
                ToWorld(ZAxisPrimary3D, z, Dimensions.Depth));
        }

        internal void OnCameraChanged()
        {
            CameraViewChanged?.Invoke(Camera, this, Chart);
        }

        private static double ToWorld(Axis3DBase axis, double value, double size)
        {
            var span = axis.Maximum - axis.Minimum;
            var fraction = span == 0 ? 0.5 : (value - axis.Minimum) / span;

            if (axis.Reversed)
            {
                fraction = 1 - fraction;
            }

            return (fraction - 0.5) * size;
        }
    }

    public class Camera3D
    {
        private const double ViewDistance = 250;

        private readonly View3D _view;
        private double _rotationX = 35.26;
        private double _rotationY = 45;

        internal Camera3D(View3D view)
        {
            _view = view;
        }

        /// <summary>Elevation in degrees.</summary>
        public double RotationX
        {
            get => _rotationX;
            set
            {
                _rotationX = value;
                _view.OnCameraChanged();
            }
        }

        /// <summary>Turn about the vertical axis in degrees.</summary>
        public double RotationY
        {
            get => _rotationY;
            set
            {
                _rotationY = value;
                _view.OnCameraChanged();
            }
        }

        public double MinimumViewDistance { get; set; }

        /// <summary>The isometric camera: elevation 35.26° (arctan 1/√2), turned 45°.</summary>
        public void SetPredefinedCamera(PredefinedCamera camera)
        {
            _rotationX = 35.26;
            _rotationY = 45;
            _view.OnCameraChanged();
        }

        public PointDouble3D GetLocationAs3DWorldCoord()
        {
            var elevation = _rotationX * Math.PI / 180;
            var turn = _rotationY * Math.PI / 180;

            return new PointDouble3D(
                ViewDistance * Math.Cos(elevation) * Math.Sin(turn),
                ViewDistance * Math.Sin(elevation),
                -ViewDistance * Math.Cos(elevation) * Math.Cos(turn));
        }
    }

    public class ZoomPanOptions3D
    {
        public bool AutoFit { get; set; }
    }

    /// <summary>The size of the view box in world units.</summary>
    public class Dimensions3D
    {
        public double Width { get; set; } = 100;

        public double Height { get; set; } = 100;

        public double Depth { get; set; } = 100;
    }

    public class Wall3D
    {
        public bool Visible { get; set; } = true;
    }

    public class Light3D
    {
        public PointFloat3D Location { get; } = new PointFloat3D();
    }

    public class PointFloat3D
    {
        public float X { get; set; }

        public float Y { get; set; }

        public float Z { get; set; }

        public void SetValues(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct PointDouble3D
    {
        public PointDouble3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }
    }
}

// Stands in for Arction LightningChart for WPF: the 3D series (surface meshes and point lines).
// They keep their data and look; nothing is drawn.
using System;
using System.Windows.Media;
using Arction.Wpf.Charting.Views.View3D;

namespace Arction.Wpf.Charting.Series3D
{
    public abstract class Series3DBase
    {
        protected Series3DBase(View3D view, Axis3DBinding xAxisBinding, Axis3DBinding yAxisBinding, Axis3DBinding zAxisBinding)
        {
            View = view;
            XAxisBinding = xAxisBinding;
            YAxisBinding = yAxisBinding;
            ZAxisBinding = zAxisBinding;
        }

        internal View3D View { get; }

        internal Axis3DBinding XAxisBinding { get; }

        internal Axis3DBinding YAxisBinding { get; }

        internal Axis3DBinding ZAxisBinding { get; }
    }

    public struct SurfacePoint
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public double Value { get; set; }

        public Color Color { get; set; }
    }

    public struct SeriesPoint3D
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }

    /// <summary>A surface of SizeX × SizeZ points.</summary>
    public class SurfaceMeshSeries3D : Series3DBase, IDisposable
    {
        public SurfaceMeshSeries3D(View3D view, Axis3DBinding xAxisBinding, Axis3DBinding yAxisBinding, Axis3DBinding zAxisBinding)
            : base(view, xAxisBinding, yAxisBinding, zAxisBinding)
        {
        }

        public SurfaceWireframeType3D WireframeType { get; set; }

        public double FadeAway { get; set; }

        public ContourLineType3D ContourLineType { get; set; }

        public double ContourLineWidth { get; set; }

        public bool DrawWireframeThrough { get; set; }

        public SurfaceFillStyle Fill { get; set; }

        public bool ShowInLegendBox { get; set; } = true;

        public object Tag { get; set; }

        public bool IncludeInAutoFit { get; set; }

        public SurfacePoint[,] Data { get; set; } = new SurfacePoint[0, 0];

        public int SizeX => Data?.GetLength(0) ?? 0;

        public int SizeZ => Data?.GetLength(1) ?? 0;

        /// <summary>Gives the mesh a new, empty data array of sizeX × sizeZ points.</summary>
        public void SetSize(int sizeX, int sizeZ)
        {
            Data = new SurfacePoint[sizeX, sizeZ];
        }

        public double GetDataYValue(int x, int z)
        {
            return Data[x, z].Y;
        }

        public double GetDataZValue(int x, int z)
        {
            return Data[x, z].Z;
        }

        /// <summary>Tells the chart the data changed in place; nothing to redraw here.</summary>
        public void InvalidateData()
        {
        }

        /// <summary>
        /// Dispose does nothing in this stub, since the series holds no chart resources to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class PointLineSeries3D : Series3DBase
    {
        public PointLineSeries3D(View3D view, Axis3DBinding xAxisBinding, Axis3DBinding yAxisBinding, Axis3DBinding zAxisBinding)
            : base(view, xAxisBinding, yAxisBinding, zAxisBinding)
        {
        }

        public bool Visible { get; set; } = true;

        public bool PointsVisible { get; set; } = true;

        public bool LineVisible { get; set; } = true;

        public Material3D Material { get; } = new Material3D();

        public LineStyle LineStyle { get; } = new LineStyle();

        public SeriesPoint3D[] Points { get; set; } = new SeriesPoint3D[0];

        /// <summary>Tells the chart the points changed in place; nothing to redraw here.</summary>
        public void InvalidateData()
        {
        }
    }

    public class Material3D
    {
        public Color EmissiveColor { get; set; }
    }
}

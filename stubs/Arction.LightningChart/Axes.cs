// Stands in for Arction LightningChart for WPF: the axes of the XY and 3D views. An axis keeps
// its range (SetRange raises RangeChanged), look and labels; XY axes map values to coordinates
// over the whole chart area (the stand-in has no margins), in device-independent units.
using System;
using System.Windows.Media;
using Arction.Wpf.Charting.Titles;
using Arction.Wpf.Charting.Views.ViewXY;

namespace Arction.Wpf.Charting.Axes
{
    public abstract class AxisBase
    {
        public Color AxisColor { get; set; } = Colors.White;

        public Color LabelsColor { get; set; } = Colors.White;

        public GridOptions MajorGrid { get; } = new GridOptions { Visible = true };

        public GridOptions MinorGrid { get; } = new GridOptions();

        public AxisTitle Title { get; } = new AxisTitle();

        public bool AllowUserInteraction { get; set; } = true;

        /// <summary>
        /// Minimum and Maximum can only be changed through SetRange in this stub, so RangeChanged
        /// fires only from there; in LightningChart both are public settable properties and can be
        /// assigned directly.
        /// </summary>
        public double Minimum { get; private set; }

        public double Maximum { get; private set; } = 10;

        public event EventHandler<RangeChangedEventArgs> RangeChanged;

        public void SetRange(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
            RangeChanged?.Invoke(this, new RangeChangedEventArgs(minimum, maximum));
        }
    }

    /// <summary>What the X and Y axes of the XY view share.</summary>
    public abstract class AxisXYBase : AxisBase
    {
        internal AxisXYBase(ViewXY view)
        {
            View = view;
        }

        public Color GridStripColor { get; set; }

        public bool PanningEnabled { get; set; } = true;

        public AxisValueType ValueType { get; set; }

        public bool AutoFormatLabels { get; set; } = true;

        public WpfFont LabelsFont { get; set; } = new WpfFont();

        internal ViewXY View { get; }
    }

    public class AxisX : AxisXYBase
    {
        internal AxisX(ViewXY view)
            : base(view)
        {
        }

        public string LabelsTimeFormat { get; set; }

        public int DateOriginDay { get; set; } = 1;

        public int DateOriginMonth { get; set; } = 1;

        public int DateOriginYear { get; set; } = 2000;

        /// <summary>A time as an axis value: seconds from the date origin.</summary>
        public double DateTimeToAxisValue(DateTime dateTime)
        {
            var day = Math.Min(DateOriginDay, DateTime.DaysInMonth(DateOriginYear, DateOriginMonth));
            return (dateTime - new DateTime(DateOriginYear, DateOriginMonth, day)).TotalSeconds;
        }

        /// <summary>The X coordinate of a value, from the left of the graph.</summary>
        public double ValueToCoordD(double value, bool useDips)
        {
            var span = Maximum - Minimum;
            var coord = span == 0 ? 0 : (value - Minimum) / span * View.Chart.GetGraphSize().Width;
            return useDips ? coord : coord * View.Chart.GetDpi().DpiScaleX;
        }

        /// <summary>The value at an X coordinate (device-independent units); false without a graph area.</summary>
        public bool CoordToValue(int coord, out double value)
        {
            var width = View.Chart.GetGraphSize().Width;
            value = 0;

            if (width <= 0 || Maximum == Minimum)
            {
                return false;
            }

            value = Minimum + (coord / width * (Maximum - Minimum));
            return true;
        }
    }

    public class AxisY : AxisXYBase
    {
        internal AxisY(ViewXY view)
            : base(view)
        {
        }

        public ScaleType ScaleType { get; set; }

        public AxisTickStyle MinorDivTickStyle { get; } = new AxisTickStyle();

        /// <summary>The Y coordinate of a value, from the top of the graph.</summary>
        public float ValueToCoord(double value, bool useDips)
        {
            var height = View.Chart.GetGraphSize().Height;
            var fraction = ToFraction(value);
            var coord = height - (fraction * height);
            return (float)(useDips ? coord : coord * View.Chart.GetDpi().DpiScaleY);
        }

        /// <summary>The value at a Y coordinate (device-independent units); false without a graph area.</summary>
        public bool CoordToValue(float coord, out double value)
        {
            var height = View.Chart.GetGraphSize().Height;
            value = 0;

            if (height <= 0 || Maximum == Minimum || (IsLogarithmic && (Minimum <= 0 || Maximum <= 0)))
            {
                return false;
            }

            var fraction = (height - coord) / height;
            value = IsLogarithmic
                ? Math.Pow(10, Math.Log10(Minimum) + (fraction * (Math.Log10(Maximum) - Math.Log10(Minimum))))
                : Minimum + (fraction * (Maximum - Minimum));
            return true;
        }

        private bool IsLogarithmic => ScaleType == ScaleType.Logarithmic;

        private double ToFraction(double value)
        {
            if (IsLogarithmic)
            {
                if (value <= 0 || Minimum <= 0 || Maximum <= 0 || Maximum == Minimum)
                {
                    return 0;
                }

                return (Math.Log10(value) - Math.Log10(Minimum)) / (Math.Log10(Maximum) - Math.Log10(Minimum));
            }

            var span = Maximum - Minimum;
            return span == 0 ? 0 : (value - Minimum) / span;
        }
    }

    public abstract class Axis3DBase : AxisBase
    {
        public bool Reversed { get; set; }

        public bool Visible { get; set; } = true;

        public bool LabelsVisible { get; set; } = true;
    }

    public class AxisX3D : Axis3DBase
    {
        public AxisXLocation3D Location { get; set; }
    }

    public class AxisY3D : Axis3DBase
    {
        public AxisYLocation3D Location { get; set; }
    }

    public class AxisZ3D : Axis3DBase
    {
        public AxisZLocation3D Location { get; set; }
    }

    public class GridOptions
    {
        public Color Color { get; set; } = Colors.Gray;

        public bool Visible { get; set; }

        public LinePattern Pattern { get; set; }
    }

    public class AxisTickStyle
    {
        public bool Visible { get; set; } = true;
    }

    public class RangeChangedEventArgs : EventArgs
    {
        internal RangeChangedEventArgs(double newMin, double newMax)
        {
            NewMin = newMin;
            NewMax = newMax;
        }

        public double NewMin { get; }

        public double NewMax { get; }
    }
}

// Stands in for Arction LightningChart for WPF: chart and axis titles.
using System.Windows.Media;

namespace Arction.Wpf.Charting.Titles
{
    public class ChartTitle
    {
        public string Text { get; set; } = string.Empty;

        public bool Visible { get; set; } = true;

        public WpfFont Font { get; set; } = new WpfFont(16d);

        public Color Color { get; set; } = Colors.Black;

        public ChartTitleAlignment Align { get; set; }

        public TextShadow Shadow { get; } = new TextShadow();

        public Highlight Highlight { get; set; }
    }

    public class AxisTitle
    {
        public string Text { get; set; } = string.Empty;

        public bool Visible { get; set; } = true;

        public bool AllowUserInteraction { get; set; } = true;

        public Color Color { get; set; } = Colors.Black;

        public WpfFont Font { get; set; } = new WpfFont();

        public TextShadow Shadow { get; } = new TextShadow();

        public int DistanceToAxis { get; set; }

        public double Angle { get; set; }
    }

    public class TextShadow
    {
        public TextShadowStyle Style { get; set; }
    }
}

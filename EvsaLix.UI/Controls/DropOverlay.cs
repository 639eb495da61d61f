using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvsaLix.UI.Controls
{
    /// <summary>
    /// A translucent cover with a centred hint text, shown over a drop target while something is
    /// dragged onto it.
    /// </summary>
    public class DropOverlay : Border
    {
        private readonly TextBlock _text;

        public DropOverlay()
        {
            _text = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                FontSize = 16,
                Foreground = Brushes.White
            };

            Background = new SolidColorBrush(Color.FromArgb(0x99, 0x20, 0x20, 0x20));
            BorderBrush = SystemColors.HighlightBrush;
            BorderThickness = new Thickness(2);
            Child = _text;
        }

        public string Text
        {
            get => _text.Text;
            set => _text.Text = value;
        }
    }
}

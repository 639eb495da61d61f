using System.Windows;

namespace EvsaLix.UI
{
    /// <summary>
    /// How a display is exported as an image: its size in pixels (null keeps the display's own)
    /// and the resolution.
    /// </summary>
    public class DisplayExportOptions
    {
        public DisplayExportOptions(Size? size, double dpi)
        {
            Size = size;
            Dpi = dpi;
        }

        public Size? Size { get; }

        public double Dpi { get; }
    }
}

using System;
using System.Drawing;

namespace EvsaLix.UI
{
    /// <summary>
    /// The system DPI as factors of the 96 DPI that WPF's device-independent units assume.
    /// </summary>
    public static class DpiHelper
    {
        private const double WPF_DPI = 96;

        private static readonly Lazy<(double X, double Y)> Factors = new Lazy<(double X, double Y)>(() =>
        {
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return (graphics.DpiX / WPF_DPI, graphics.DpiY / WPF_DPI);
            }
        });

        public static double DpiXFactor => Factors.Value.X;

        public static double DpiYFactor => Factors.Value.Y;

        /// <summary>
        /// Converts a length in screen pixels to device-independent units, along X when horizontal
        /// is true, along Y otherwise.
        /// </summary>
        public static double PxToDip(double pixels, bool horizontal)
        {
            return pixels / (horizontal ? DpiXFactor : DpiYFactor);
        }
    }
}

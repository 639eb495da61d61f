// Stands in for the DevExpress.Xpf.Core.Native Rect helpers: Center().
using System.Windows;

namespace DevExpress.Xpf.Core.Native
{
    public static class RectExtensions
    {
        /// <summary>
        /// The middle of the rectangle, e.g. (10, 20, 100, 50) gives (60, 45).
        /// </summary>
        public static Point Center(this Rect rect)
        {
            return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }
    }
}

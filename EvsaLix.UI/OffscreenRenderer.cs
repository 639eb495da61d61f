using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace EvsaLix.UI
{
    /// <summary>
    /// Renders WPF content that is never shown in a window into a bitmap.
    /// </summary>
    public static class OffscreenRenderer
    {
        private const double WPF_DPI = 96;

        /// <summary>
        /// Builds a grid of the size, lets the caller fill it, lays it out and renders it at the
        /// DPI; the frozen bitmap can be used on any thread.
        /// </summary>
        public static Task<BitmapSource> RenderOffscreen(Size size, Action<Grid> configure, double dpi)
        {
            if (configure == null)
            {
                throw new ArgumentNullException(nameof(configure));
            }

            return DispatcherTaskScheduler.Run(async () =>
            {
                var grid = new Grid
                {
                    Width = size.Width,
                    Height = size.Height
                };

                configure(grid);

                // Work the content queued while it was built (bindings, loaded handlers) runs
                // before the layout pass.
                await Dispatcher.Yield(DispatcherPriority.Background);

                grid.Measure(size);
                grid.Arrange(new Rect(size));
                grid.UpdateLayout();

                var bitmap = new RenderTargetBitmap(
                    (int)Math.Ceiling(size.Width * dpi / WPF_DPI),
                    (int)Math.Ceiling(size.Height * dpi / WPF_DPI),
                    dpi,
                    dpi,
                    PixelFormats.Pbgra32);
                bitmap.Render(grid);
                bitmap.Freeze();

                return (BitmapSource)bitmap;
            });
        }
    }
}

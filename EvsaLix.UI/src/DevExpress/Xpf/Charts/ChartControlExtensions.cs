/*
 * Renders a chart to a frozen bitmap without changing the on-screen control. The live chart's
 * layout is saved to a memory stream, and its data context is read on its own dispatcher. Both are
 * loaded into a new chart, which the caller's callback may then adjust. The pixel size comes from
 * the export options or from the live chart's actual size, and it is scaled by the requested DPI
 * against the device DPI. The chart is then exported as an image and decoded into a BitmapSource.
 */
using System;

namespace DevExpress.Xpf.Charts
{
    using System.IO;
    using System.Reactive.Disposables;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media.Imaging;

    using EvsaLix.Extensions;
    using EvsaLix.UI;

    public static class ChartControlExtensions
    {
		/// <summary>
		/// Baseline WPF DPI, used when no presentation source supplies a device transform.
		/// </summary>
		private const double DEFAULT_DPI = 96;

        public static async Task<BitmapSource> RenderOffscreen(
            this ChartControl chartControl,
            DisplayExportOptions options,
            Action<ChartControl> offscreenChartConfigure)
        {
			return await DispatcherTaskScheduler
                .Run(async () =>
                {
                    var offscreenChart = new ChartControl();
                    using(var exportStream = new MemoryStream())
                    {
                        // The source chart is bound to its dispatcher, so its layout and data
                        // context are read together in one call on that dispatcher.
                        var sourceDataContext = await chartControl
                            .Dispatcher
                            .InvokeAsync(() =>
                            {
                                chartControl.SaveToStream(exportStream);
                                return chartControl.DataContext;
                            });

						// Rewind after saving; otherwise loading would start at the end of the
						// stream and read nothing.
						exportStream.Seek(0, SeekOrigin.Begin);

                        offscreenChart.LoadFromStream(exportStream);
                        offscreenChart.DataContext = sourceDataContext;
                    }

                    // Clears the offscreen chart's data context when the block exits, whether
                    // through the return below or an exception.
                    using (Disposable.Create(offscreenChart, c => c.DataContext = null))
                    {
                        offscreenChartConfigure(offscreenChart);
                        int imageWidth, imageHeight;

                        // Without an explicit size, the live chart's current rendered size is
                        // used, truncated to whole pixels.
                        if (options.Size == null)
                        {
                            (imageWidth, imageHeight) = await chartControl
                                .Dispatcher
                                .InvokeAsync(() => ((int)chartControl.ActualWidth, (int)chartControl.ActualHeight));
                        }
                        else
                        {
                            imageWidth = (int)options.Size.Value.Width;
                            imageHeight = (int)options.Size.Value.Height;
                        }
                        
                        var source = PresentationSource.FromVisual(offscreenChart);
                        var dpiX = DEFAULT_DPI;
                        var dpiY = DEFAULT_DPI;

                        if(source?.CompositionTarget != null)
                        {
                            dpiX = DEFAULT_DPI * source.CompositionTarget.TransformToDevice.M11;
                            dpiY = DEFAULT_DPI * source.CompositionTarget.TransformToDevice.M22;
                        }

                        var scaleFactor = options.Dpi;

                        // Example: a width of 800 pixels, Dpi 192 and a device DPI of 96 give 800
                        // * 192 / 96 = 1600.
                        var scaledWidth = (imageWidth) * scaleFactor / dpiX;
                        var scaledHeight = (imageHeight) * scaleFactor / dpiY;

                        offscreenChart.Width = scaledWidth;
                        offscreenChart.Height = scaledHeight;

                        using (var stream = new MemoryStream())
                        {
                            offscreenChart.ExportToImage(
                                stream,
                                new DevExpress.XtraPrinting.ImageExportOptions
                                {
                                    Resolution = (int)options.Dpi,
                                    TextRenderingMode = DevExpress.XtraPrinting.TextRenderingMode.ClearTypeGridFit
                                });

                            stream.Seek(0, SeekOrigin.Begin);

                            var bitmapImage = new BitmapImage();
                            bitmapImage.BeginInit();
                            bitmapImage.StreamSource = stream;
                            // OnLoad decodes the whole image during EndInit, so the stream can be
                            // disposed when the block exits.
                            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                            bitmapImage.EndInit();
                            // Freezing lets the returned bitmap be used from threads other than
                            // the one that created it.
                            bitmapImage.Freeze();

							return bitmapImage;
                        }
                    }
                })
                .ConfigureAwait(false);
        }
    }
}

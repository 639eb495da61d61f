// Stands in for Arction LightningChart for WPF: the chart element. It keeps what it is given
// (options, views, title, backgrounds) and draws nothing. A "render" is a dispatcher pass that
// raises AfterRendering: once the chart is loaded (or headless), after the last EndUpdate, on a
// size change and, in live mode, for a new AfterRendering handler (a live chart redraws all the
// time). Export gives a PNG of the asked size filled with the chart background colour.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Arction.Wpf.Charting.Titles;

namespace Arction.Wpf.Charting
{
    public delegate void ChartMessageEventHandler(ChartMessageInfo info);

    public delegate void RenderingEngineChangedEventHandler(RendererDeviceType deviceType, RenderDeviceInfo info, LightningChart chart, DateTime timeStamp);

    /// <summary>
    /// The chart. Stands in the visual tree like any control but shows nothing.
    /// </summary>
    public class LightningChart : Control, IDisposable
    {
        private readonly List<EngineInitResult> _engineInitResults = new List<EngineInitResult>();
        private EventHandler<AfterRenderingEventArgs> _afterRendering;
        private int _beginUpdateCount;
        private bool _renderPending;
        private bool _deviceCreated;
        private bool _disposed;

        public LightningChart()
        {
            ViewXY = new Views.ViewXY.ViewXY(this);
            View3D = new Views.View3D.View3D(this);

            Loaded += WhenLoaded;
            SizeChanged += (sender, e) => RequestRender();
        }

        /// <summary>The deployment key last set; only kept.</summary>
        internal static string DeploymentKey { get; private set; }

        public ChartRenderOptions ChartRenderOptions { get; } = new ChartRenderOptions();

        public ChartOptions Options { get; } = new ChartOptions();

        public string ChartName { get; set; }

        public ChartTitle Title { get; } = new ChartTitle();

        public BackgroundFill ChartBackground { get; } = new BackgroundFill();

        public Views.ViewXY.ViewXY ViewXY { get; }

        public Views.View3D.View3D View3D { get; }

        public ActiveView ActiveView { get; set; }

        public event ChartMessageEventHandler ChartMessage;

        public event RenderingEngineChangedEventHandler RenderingEngineChanged;

        /// <summary>Raised after each render pass.</summary>
        public event EventHandler<AfterRenderingEventArgs> AfterRendering
        {
            add
            {
                _afterRendering += value;

                if (ChartRenderOptions.UpdateType == ChartUpdateTypes.Live)
                {
                    RequestRender();
                }
            }
            remove => _afterRendering -= value;
        }

        public static void SetDeploymentKey(string key)
        {
            DeploymentKey = key;
        }

        /// <summary>
        /// Creates the (blank) rendering device and reports it through RenderingEngineChanged.
        /// </summary>
        public bool InitializeRenderingDevice(bool headless)
        {
            CreateDevice();
            return true;
        }

        public IList<EngineInitResult> GetLastEngineInitResults()
        {
            return _engineInitResults.ToArray();
        }

        public void BeginUpdate()
        {
            _beginUpdateCount++;
        }

        /// <summary>Closes one BeginUpdate; the last one renders. Without an open one it does nothing.</summary>
        public void EndUpdate()
        {
            if (_beginUpdateCount == 0)
            {
                return;
            }

            _beginUpdateCount--;
            RequestRender();
        }

        public int GetBeginUpdateCount()
        {
            return _beginUpdateCount;
        }

        public int GetBeginUpdateCountPublic()
        {
            return _beginUpdateCount;
        }

        /// <summary>
        /// Writes a width × height image filled with the chart background colour; false when the
        /// size is empty.
        /// </summary>
        public bool SaveToStream(Stream stream, TargetImageFormat format, int width, int height, bool fullQuality)
        {
            if (stream == null || width <= 0 || height <= 0)
            {
                return false;
            }

            var color = ChartBackground.Color;
            var stride = width * 4;
            var pixels = new byte[stride * height];

            // Pbgra32 holds colour premultiplied by alpha.
            var b = (byte)(color.B * color.A / 255);
            var g = (byte)(color.G * color.A / 255);
            var r = (byte)(color.R * color.A / 255);

            for (var i = 0; i < pixels.Length; i += 4)
            {
                pixels[i] = b;
                pixels[i + 1] = g;
                pixels[i + 2] = r;
                pixels[i + 3] = color.A;
            }

            var bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Pbgra32, null, pixels, stride);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(stream);

            return true;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            Loaded -= WhenLoaded;
            _afterRendering = null;
            ChartMessage = null;
            RenderingEngineChanged = null;
        }

        /// <summary>The graph area in device-independent units: the whole chart (no margins).</summary>
        internal Size GetGraphSize()
        {
            var width = ActualWidth > 0 ? ActualWidth : double.IsNaN(Width) ? 0 : Width;
            var height = ActualHeight > 0 ? ActualHeight : double.IsNaN(Height) ? 0 : Height;
            return new Size(width, height);
        }

        /// <summary>Device pixels per device-independent unit.</summary>
        internal DpiScale GetDpi()
        {
            return VisualTreeHelper.GetDpi(this);
        }

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            if (!_deviceCreated)
            {
                CreateDevice();
            }

            RequestRender();
        }

        private void CreateDevice()
        {
            _deviceCreated = true;
            _engineInitResults.Clear();
            _engineInitResults.Add(new EngineInitResult(RendererDeviceType.Blank, true));

            RenderingEngineChanged?.Invoke(RendererDeviceType.Blank, RenderDeviceInfo.Blank, this, DateTime.Now);
        }

        private void RequestRender()
        {
            if (_disposed || _renderPending || _beginUpdateCount > 0 || !(IsLoaded || ChartRenderOptions.HeadlessMode))
            {
                return;
            }

            _renderPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                _renderPending = false;

                if (!_disposed && _beginUpdateCount == 0)
                {
                    _afterRendering?.Invoke(this, new AfterRenderingEventArgs());
                }
            }));
        }
    }

    /// <summary>How and when the chart renders.</summary>
    public class ChartRenderOptions
    {
        public bool HeadlessMode { get; set; }

        public ChartUpdateTypes UpdateType { get; set; }

        public FontsRenderingQuality FontsQuality { get; set; }

        public int FrameRateLimit { get; set; }

        public bool UpdateOnResize { get; set; }

        public int UpdateOnResizeTimeInterval { get; set; }

        public bool ForceDeviceCreateOnResize { get; set; }
    }

    public class ChartOptions
    {
        public MessageSeverity ChartMessageMinimumLevel { get; set; }

        public bool AllowInternalCursorChange { get; set; } = true;
    }

    /// <summary>A background: colour, gradient colour and fill.</summary>
    public class BackgroundFill
    {
        public Color Color { get; set; } = Colors.White;

        public Color GradientColor { get; set; } = Colors.White;

        public GradientFill GradientFill { get; set; }
    }

    public class AfterRenderingEventArgs : EventArgs
    {
    }

    /// <summary>A line's look.</summary>
    public class LineStyle
    {
        public Color Color { get; set; } = Colors.White;

        public float Width { get; set; } = 1;

        public LinePattern Pattern { get; set; }

        public LineAntialias AntiAliasing { get; set; }

        public LineOptimization LineOptimization { get; set; }
    }

    public class WpfFont
    {
        public WpfFont()
            : this(12d)
        {
        }

        public WpfFont(double size)
        {
            Size = size;
        }

        public FontFamily Family { get; set; } = new FontFamily("Segoe UI");

        public double Size { get; set; }

        public bool Bold { get; set; }
    }
}

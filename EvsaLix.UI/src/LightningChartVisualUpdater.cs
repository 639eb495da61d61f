using System;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.Views;
using EvsaLix.Extensions;
using EvsaLix.UI.Themes;

namespace EvsaLix.UI;

public class LightningChartVisualUpdater : DisposableBase
{
    private readonly LightningChart _chart;
    private readonly IObservable<bool> _loadedObservable;
    private const int EXPORT_IMAGE_RETRY_COUNT = 2;

    protected LightningChartVisualUpdater(LightningChart chart)
    {
        _chart = chart ?? throw new ArgumentNullException(nameof(chart));
        Invoker = new DispatcherInvoker(_chart.Dispatcher);

        if (chart.ChartRenderOptions.HeadlessMode)
        {
            _loadedObservable = Observable.Return(true).Do(v => IsChartLoaded = v);
        }
        else
        {
            // The observable is cold, so every subscriber, including the Loaded property, attaches
            // its own Loaded handler. StartWith emits the current IsLoaded first, so a chart that
            // is already loaded is seen at once. Do runs before DistinctUntilChanged, so
            // IsChartLoaded is updated on every emitted value.
            _loadedObservable = Observable.Defer(() => Observable
                .FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                    h => _chart.Loaded += h,
                    h => _chart.Loaded -= h)
                .Select(_ => true)
                .StartWith(_chart.IsLoaded)
                .Do(v => IsChartLoaded = v)
                .DistinctUntilChanged());
        }

        // Start processing as soon as we are ready
        _loadedObservable
            .ObserveOnDispatcher()
            .Where(v => v)
            .Take(1)
            .Subscribe(v =>
            {
                // The subscription is not tied to disposal, so the view may be disposed before the
                // chart loads. Configuring or hooking the theme event after disposal has to be
                // skipped here.
                if (IsDisposed)
                {
                    return;
                }

                // Take(1) means the chart is configured and themed once per instance, on the
                // dispatcher, after the first true load value.
                UseChart(ConfigureChartInternal);

                // The theme handler is attached only after the first configuration, so a theme
                // change cannot reach a chart that is not configured yet. It is detached when this
                // instance is disposed.
                ThemeLoader.ThemeChanged += WhenApplicationThemeChanges;
                Disposable
                    .Create(() => ThemeLoader.ThemeChanged -= WhenApplicationThemeChanges)
                    .DisposeWith(this);
            });
    }

    private void WhenApplicationThemeChanges(object sender, EventArgs e)
    {
        UseChart(chart =>
            SetTheme(
                chart,
                PaperStyle == PaperStyle.Light
                    ? ThemeColors.Light
                    : ThemeColors.Dark));
    }

    /// <summary>
    /// Gets whether the chart is loaded or not.
    /// </summary>
    public bool IsChartLoaded { get; private set; }

    protected DispatcherInvoker Invoker { get; }

    /// <summary>
    /// Read from the active theme on every access, so a theme change is picked up without caching.
    /// </summary>
    protected static PaperStyle PaperStyle => ThemeLoader.ActiveTheme.Identifier.PaperStyle;

    /// <summary>
    /// Gets an observable that pushes a value when the chart is loaded.
    /// </summary>
    public IObservable<Unit> Loaded => _loadedObservable.Where(v => v).Take(1).Select(_ => Unit.Default);

    /// <summary>
    /// Resumes drawing the chart.
    /// </summary>
    public void Resume()
    {
        if (!IsDispatcherRunning())
        {
            return;
        }

        if (_chart.Dispatcher.CheckAccess() == false)
        {
            throw new InvalidOperationException("This call must be made on the UI thread.");
        }

        // Returns without calling EndUpdate when nothing is open. This keeps Resume from driving
        // the count negative, for example when Suspend returned early during dispatcher shutdown.
        if (_chart.GetBeginUpdateCount() == 0)
        {
            return;
        }

        _chart.EndUpdate();
    }

    /// <summary>
    /// Suspends drawing the chart.
    /// </summary>
    public void Suspend()
    {
        if (!IsDispatcherRunning())
        {
            return;
        }

        if (_chart.Dispatcher.CheckAccess() == false)
        {
            throw new InvalidOperationException("This call must be made on the UI thread.");
        }

        _chart.BeginUpdate();
    }

    private bool IsDispatcherRunning()
    {
        // Both checks are needed because either stage of shutdown should stop all chart work.
        // While shutdown is in progress, calls become no-ops instead of throwing.
        return _chart?.Dispatcher.HasShutdownStarted != true && _chart?.Dispatcher.HasShutdownFinished != true;
    }

    /// <summary>
    /// Initializes a newly created chart for first usage.
    /// </summary>
    /// <param name="chart">The chart.</param>
    protected virtual void ConfigureChart(LightningChart chart)
    {
        // Border and focus styling are applied only to a loaded chart. The background settings
        // below are applied in every case.
        if (chart.IsLoaded)
        {
            chart.FocusVisualStyle = null;
            chart.BorderBrush = Brushes.Transparent;
            chart.BorderThickness = new Thickness(0);
        }

        chart.ChartBackground.GradientColor = System.Windows.Media.Colors.Transparent;
        chart.ChartBackground.GradientFill = GradientFill.Solid;

        chart.ViewXY.GraphBackground
            .GradientColor = System.Windows.Media.Colors.Transparent;
        chart.ViewXY.GraphBackground
            .GradientFill = GradientFill.Solid;

        foreach (var legend in chart.ViewXY.LegendBoxes)
        {
            legend.Visible = false;
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Once the dispatcher is shutting down, disposal is allowed from any thread. Otherwise it
        // must happen on the UI thread.
        if (!IsDispatcherRunning())
        {
            base.Dispose(disposing);
            return;
        }

        if (_chart.Dispatcher.CheckAccess() == false)
        {
            throw new InvalidOperationException("This call must be made on the UI thread.");
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Renders the state of the chart offscreen as a <see cref="BitmapSource"/>.
    /// </summary>
    /// <param name="width">The desired width</param>
    /// <param name="height">The desired height</param>
    /// <param name="dpi">The exported image DPI.</param>
    /// <param name="configureOffscreenChart">
    /// Called on the provided chart, after it has been added to the offscreen canvas.
    /// </param>
    /// <param name="cleanChart">
    /// Called when the rendering is completed.
    /// </param>
    /// <returns>The rendered chart.</returns>
    protected static async Task<BitmapSource> RenderOffscreen(
        int width,
        int height,
        double dpi,
        Func<LightningChart, Task> configureOffscreenChart,
        Func<LightningChart, Task> cleanChart)
    {
        try
        {
            // Any exception from the headless path triggers the WPF fallback, including one thrown
            // by configureOffscreenChart or cleanChart. Both callbacks can therefore run twice,
            // each time on a different chart instance.
            return await RenderOffscreenHeadless(width, height, dpi, configureOffscreenChart, cleanChart)
                .ConfigureAwait(false);
        }
        catch
        {
            // Headless chart rendering may fail on some systems
            // In that case we retry with a WPF proxy
            return await RenderOffscreenWpf(width, height, dpi, configureOffscreenChart, cleanChart)
                .ConfigureAwait(false);
        }
    }

    private static Task<BitmapSource> RenderOffscreenWpf(
        int width,
        int height,
        double dpi,
        Func<LightningChart, Task> configureOffscreenChart,
        Func<LightningChart, Task> cleanChart)
    {
        // Converts the requested size to device-independent units. With a 1.25 factor the scale is
        // 120, so width 1000 at dpi 300 gives a render width of 1000 * 300 / 120 = 2500. The cast
        // truncates the fraction.
        var scaleX = DpiHelper.DpiXFactor * 96;
        var scaleY = DpiHelper.DpiYFactor * 96;

        var renderWidth = (int)(width * dpi / scaleX);
        var renderHeight = (int)(height * dpi / scaleY);

        return DispatcherTaskScheduler.Run(async () =>
        {
            var canvas = new Grid
            {
                Width = renderWidth,
                Height = renderHeight
            };

            using var wrap = LightningChartProvider.NewChart();
            var chart = wrap.Chart;

            // The chart needs a parent that has been measured and arranged before it can be sized
            // and saved on this path.
            canvas.Children.Add(chart);

            canvas.Measure(new Size(renderWidth, renderHeight));
            canvas.Arrange(new Rect(new Size(renderWidth, renderHeight)));
            canvas.UpdateLayout();

            try
            {
                // Increment the count by 1... this is at least 1
                chart.BeginUpdate();

                chart.Width = renderWidth;
                chart.Height = renderHeight;

                await configureOffscreenChart(chart);

                // A count above 1 means the callback left its own BeginUpdate calls open. A count
                // of 0 means it already closed this one, so EndUpdate is skipped to avoid going
                // below zero.
                var count = chart.GetBeginUpdateCountPublic();
                if (count > 1)
                {
                    throw new InvalidOperationException(
                        "The begin update count on the chart is unbalanced. " +
                        "Be sure to call end update for all begin update invocations.");
                }

                if (count == 1)
                {
                    chart.EndUpdate();
                }

                // No rendering may happen here... so don't "wait" for the renderer
                var image = GetChartImage(chart, renderWidth, renderHeight);
                return image;
            }
            finally
            {
                // The chart is detached from the temporary grid before cleanup and before the
                // using block disposes it.
                canvas.Children.Clear();
                await cleanChart(chart);
            }
        });
    }

    private static Task<BitmapSource> RenderOffscreenHeadless(
        int width,
        int height,
        double dpi,
        Func<LightningChart, Task> configureOffscreenChart,
        Func<LightningChart, Task> cleanChart)
    {
        var scaleX = DpiHelper.DpiXFactor * 96;
        var scaleY = DpiHelper.DpiYFactor * 96;

        var renderWidth = (int)(width * dpi / scaleX);
        var renderHeight = (int)(height * dpi / scaleY);

        return DispatcherTaskScheduler.Run(async () =>
        {
            using var wrap = LightningChartProvider.NewHeadlessChart();
            var offscreenChart = wrap.Chart;

            try
            {
                // Increment the count by 1... this is at least 1
                offscreenChart.BeginUpdate();

                offscreenChart.Width = renderWidth;
                offscreenChart.Height = renderHeight;

                await configureOffscreenChart(offscreenChart);

                // The same balance rule applies as on the WPF path. Only the single BeginUpdate
                // made here may still be open.
                var count = offscreenChart.GetBeginUpdateCountPublic();
                if (count > 1)
                {
                    throw new InvalidOperationException(
                        "The begin update count on the chart is unbalanced. " +
                        "Be sure to call end update for all begin update invocations.");
                }

                if (count == 1)
                {
                    offscreenChart.EndUpdate();
                }

                // No rendering may happen here... so don't "wait" for the renderer
                var image = GetChartImage(offscreenChart, renderWidth, renderHeight);
                return image;
            }
            finally
            {
                await cleanChart(offscreenChart);
            }
        });
    }

    private static BitmapSource GetChartImage(LightningChart chart, int width, int height)
    {
        // Allows up to EXPORT_IMAGE_RETRY_COUNT attempts, counting both a false return from
        // SaveToStream and a thrown exception. An exception on the last attempt is rethrown. Two
        // false returns end in GraphicsException.
        var retryCount = 0;

        do
        {
            try
            {
                ++retryCount;

                using (var stream = new MemoryStream())
                {
                    if (!chart.SaveToStream(stream, TargetImageFormat.Png, width, height, true))
                    {
                        // continue jumps to the while condition, so a false result still uses up
                        // one attempt.
                        continue;
                    }

                    stream.Seek(0, SeekOrigin.Begin);

                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.StreamSource = stream;
                    // OnLoad decodes the image fully during EndInit, so the stream can be disposed
                    // when the using block ends.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    // Freezing makes the bitmap usable from threads other than the dispatcher that
                    // created it.
                    bitmap.Freeze();

                    return bitmap;
                }
            }
            catch
            {
                if (retryCount == EXPORT_IMAGE_RETRY_COUNT)
                {
                    throw;
                }
            }
        } while (retryCount < EXPORT_IMAGE_RETRY_COUNT);

        throw new GraphicsException(
            "The chart could not be exported. Check lightning chart output for further information.");
    }

    protected static void SetAxisTheme(AxisBase axis, ThemeColors colors)
    {
        axis.AxisColor = colors.GridColor;
        axis.LabelsColor = colors.TextColor;
        axis.MajorGrid.Color = colors.GridColor;
        axis.MinorGrid.Color = colors.GridColor;

        switch (axis)
        {
            case AxisX axisX:
                axisX.GridStripColor = colors.GridColor;
                axisX.Title.Color = colors.TextColor;
                break;

            case AxisY axisY:
                axisY.GridStripColor = colors.GridColor;
                axisY.Title.Color = colors.TextColor;
                break;

            case Axis3DBase axis3DBase:
                axis3DBase.Title.Color = colors.TextColor;
                break;
        }
    }

    protected virtual void SetTheme(LightningChart chart, ThemeColors colors)
    {
        // Returns without changing anything when the chart or its XY view or background is null.
        if (chart?.ViewXY == null || chart.ChartBackground == null)
        {
            return;
        }

        // ReSharper disable once UseObjectOrCollectionInitializer
        var viewXY = chart.ViewXY;

        // Assumes at least one X and one Y axis. An empty collection throws here.
        var axisX = viewXY.XAxes[0];
        var axisY = viewXY.YAxes[0];

        // Chart background
        chart.Background = new SolidColorBrush(colors.BackgroundColor);

        chart.ChartBackground.GradientColor = colors.BackgroundColor;
        chart.ChartBackground.Color = colors.BackgroundColor;

        // ReSharper disable once StyleCop.SA1128
        viewXY.Border.Color = colors.GridColor;

        viewXY.GraphBackground.Color = colors.BackgroundColor;
        viewXY.GraphBackground.GradientColor = colors.BackgroundColor;

        SetAxisTheme(axisX, colors);
        SetAxisTheme(axisY, colors);
    }

    /// <summary>
    /// Defers an action for later execution on the WPF render thread.
    /// </summary>
    /// <param name="action">The deferred action.</param>
    protected void UseChart(Action<LightningChart> action)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        if (_chart == null)
        {
            throw new InvalidOperationException("A chart has not been assigned.");
        }

        // Calls made before the chart loads are dropped silently. The generic UseChart<T> and the
        // UseChartAsync<T> overloads throw instead.
        if (!IsChartLoaded)
        {
            return;
        }

        if (!IsDispatcherRunning())
        {
            return;
        }

        // IsDisposed is checked after the load and dispatcher checks. A call on a disposed
        // instance therefore only throws while the chart is loaded and the dispatcher is running.
        if (IsDisposed)
        {
            // Only reject the call if the chart is disposed
            throw new ObjectDisposedException("The chart is disposed.");
        }

        // Deliberately synchronous call
        Invoker.Invoke(() => CallWithChart(action, true));
    }

    /// <summary>
    /// Defers an action for later execution on the WPF render thread.
    /// </summary>
    /// <param name="action">The deferred action.</param>
    /// <returns>The task that represents the asynchronous action.</returns>
    protected Task UseChartAsync(Action<LightningChart> action)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        if (_chart == null)
        {
            throw new InvalidOperationException("A chart has not been assigned.");
        }

        if (!IsChartLoaded)
        {
            // For convenience we do not want to throw for this scenario
            return Task.CompletedTask;
        }

        if (!IsDispatcherRunning())
        {
            // For convenience we do not want to throw for this scenario
            return Task.CompletedTask;
        }

        if (IsDisposed)
        {
            // Only reject the call if the chart is disposed
            throw new ObjectDisposedException("The chart is disposed.");
        }

        return Invoker.InvokeAsync(() => CallWithChart(action, true));
    }

    /// <summary>
    /// Defers an asynchronous action for later execution on the WPF render thread.
    /// </summary>
    /// <param name="action">The deferred action.</param>
    /// <returns>The task that represents the asynchronous action.</returns>
    protected Task UseChartAsync(Func<LightningChart, Task> action)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        if (_chart == null)
        {
            throw new InvalidOperationException("A chart has not been assigned.");
        }

        if (!IsChartLoaded)
        {
            // For convenience we do not want to throw for this scenario
            return Task.CompletedTask;
        }

        if (!IsDispatcherRunning())
        {
            // For convenience we do not want to throw for this scenario
            return Task.CompletedTask;
        }

        if (IsDisposed)
        {
            // Only reject the call if the chart is disposed
            throw new ObjectDisposedException("The chart is disposed.");
        }

        // Returns the Task from the dispatched lambda, so the caller waits until the async action
        // itself has finished.
        return Invoker.InvokeAsync(async () => await CallWithChartAsync(action, true).ConfigureAwait(false));
    }

    /// <summary>
    /// Defers an asynchronous function that returns a result for later execution on the WPF render thread.
    /// </summary>
    /// <typeparam name="T">The function return type.</typeparam>
    /// <param name="action">The deferred action.</param>
    /// <returns>The task that represents the asynchronous action.</returns>
    protected Task<T> UseChartAsync<T>(Func<LightningChart, Task<T>> action)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        if (_chart == null)
        {
            throw new InvalidOperationException("A chart has not been assigned.");
        }

        if (!IsChartLoaded)
        {
            throw new InvalidOperationException("The chart has not been loaded yet.");
        }

        // During shutdown the call returns default(T) instead of running the function, so callers
        // must handle default.
        if (!IsDispatcherRunning())
        {
            // For convenience we do not want to throw for this scenario
            return Task.FromResult(default(T));
        }

        if (IsDisposed)
        {
            // Only reject the call if the chart is disposed
            throw new ObjectDisposedException("The chart is disposed.");
        }

        // Asynchronous variant which handles async anon delegates in the function call
        return Invoker.InvokeAsync(async () => await CallWithChartAsync(action, true)).Unwrap();
    }

    /// <summary>
    /// Defers a function that returns a result for later execution on the WPF render thread.
    /// </summary>
    /// <typeparam name="T">The function return type.</typeparam>
    /// <param name="action">The deferred action.</param>
    /// <returns>The task that represents the asynchronous action.</returns>
    protected Task<T> UseChartAsync<T>(Func<LightningChart, T> action)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        if (_chart == null)
        {
            throw new InvalidOperationException("A chart has not been assigned.");
        }

        if (!IsChartLoaded)
        {
            throw new InvalidOperationException("The chart has not been loaded yet.");
        }

        if (!IsDispatcherRunning())
        {
            // For convenience we do not want to throw for this scenario
            return Task.FromResult(default(T));
        }

        if (IsDisposed)
        {
            // Only reject the call if the chart is disposed
            throw new ObjectDisposedException("The chart is disposed.");
        }

        return Invoker.InvokeAsync(() => CallWithChart(action, true));
    }

    /// <summary>
    /// Defers an action which returns a result for later execution on the WPF render thread.
    /// </summary>
    /// <typeparam name="T">The function return type.</typeparam>
    /// <param name="function">The deferred action.</param>
    /// <returns>The result of invoking the action.</returns>
    protected T UseChart<T>(Func<LightningChart, T> function)
    {
        if (function == null)
        {
            throw new ArgumentNullException(nameof(function));
        }

        if (_chart == null)
        {
            throw new InvalidOperationException("A chart has not been assigned.");
        }

        if (!IsChartLoaded)
        {
            throw new InvalidOperationException("The chart is not loaded.");
        }

        if (!IsDispatcherRunning())
        {
            // For convenience we do not want to throw for this scenario
            return default;
        }

        if (IsDisposed)
        {
            // Only reject the call if the chart is disposed
            throw new ObjectDisposedException("The chart is disposed.");
        }

        // Deliberately synchronous call
        return Invoker.Invoke(() => CallWithChart(function, true));
    }

    /// <summary>
    /// Defers an action for later execution on the WPF render thread without using suspend/resume.
    /// </summary>
    /// <param name="action">The deferred action.</param>
    protected void UseChartWithoutSuspend(Action<LightningChart> action)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        if (_chart == null)
        {
            throw new InvalidOperationException("A chart has not been assigned.");
        }

        if (!IsChartLoaded)
        {
            return;
        }

        if (!IsDispatcherRunning())
        {
            return;
        }

        if (IsDisposed)
        {
            // Only reject the call if the chart is disposed
            throw new ObjectDisposedException("The chart is disposed.");
        }

        // Deliberately synchronous call
        Invoker.Invoke(() => CallWithChart(action, false));
    }

    /// <summary>
    /// Defers a function for later execution on the WPF render thread without using suspend/resume.
    /// </summary>
    /// <typeparam name="T">The return type of the function.</typeparam>
    /// <param name="function">The deferred action.</param>
    /// <returns>The result of the call to the function.</returns>
    protected T UseChartWithoutSuspend<T>(Func<LightningChart, T> function)
    {
        if (function == null)
        {
            throw new ArgumentNullException(nameof(function));
        }

        if (_chart == null)
        {
            throw new InvalidOperationException("A chart has not been assigned.");
        }

        // This overload returns default(T) before load rather than throwing like UseChart<T>.
        if (!IsChartLoaded)
        {
            return default;
        }

        if (!IsDispatcherRunning())
        {
            // For convenience we do not want to throw for this scenario
            return default;
        }

        if (IsDisposed)
        {
            // Only reject the call if the chart is disposed
            throw new ObjectDisposedException("The chart is disposed.");
        }

        return Invoker.Invoke(() => CallWithChart(function, false));
    }

    protected async Task UseChartWithoutSuspendAsync(Action<LightningChart> action)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        if (_chart == null)
        {
            throw new InvalidOperationException("A chart has not been assigned.");
        }

        if (!IsChartLoaded)
        {
            return;
        }

        if (!IsDispatcherRunning())
        {
            return;
        }

        if (IsDisposed)
        {
            // Only reject the call if the chart is disposed
            throw new ObjectDisposedException("The chart is disposed.");
        }

        await Invoker.InvokeAsync(() => CallWithChart(action, false)).ConfigureAwait(false);
    }

    protected async Task<T> UseChartWithoutSuspendAsync<T>(Func<LightningChart, T> function)
    {
        if (function == null)
        {
            throw new ArgumentNullException(nameof(function));
        }

        if (_chart == null)
        {
            throw new InvalidOperationException("A chart has not been assigned.");
        }

        if (!IsChartLoaded)
        {
            return default;
        }

        if (!IsDispatcherRunning())
        {
            return default;
        }

        if (IsDisposed)
        {
            // Only reject the call if the chart is disposed
            throw new ObjectDisposedException("The chart is disposed.");
        }

        var result = await Invoker
            .InvokeAsync(() => CallWithChart(function, false))
            .ConfigureAwait(false);

        return result;
    }

    protected async Task<T> UseChartWithoutSuspendAsync<T>(Func<LightningChart, Task<T>> function)
    {
        if (function == null)
        {
            throw new ArgumentNullException(nameof(function));
        }

        if (_chart == null)
        {
            throw new InvalidOperationException("A chart has not been assigned.");
        }

        if (!IsChartLoaded)
        {
            return default;
        }

        if (!IsDispatcherRunning())
        {
            return default;
        }

        if (IsDisposed)
        {
            // Only reject the call if the chart is disposed
            throw new ObjectDisposedException("The chart is disposed.");
        }

        // Unwrap makes the await cover the whole async function, not only the point where it was
        // dispatched.
        var result = await Invoker
            .InvokeAsync(() => CallWithChartAsync(function, false)).Unwrap()
            .ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// Suspend and Resume wrap the action, and Resume runs in finally. A throwing action therefore
    /// still ends its update, and nested calls keep the count balanced.
    /// </summary>
    private void CallWithChart(Action<LightningChart> action, bool suspend)
    {
        try
        {
            if (suspend)
            {
                Suspend();
            }

            action(_chart);
        }
        finally
        {
            if (suspend)
            {
                Resume();
            }
        }
    }

    /// <summary>
    /// Resume runs only after the awaited action completes, so redrawing stays paused across all
    /// its awaits.
    /// </summary>
    private async Task CallWithChartAsync(Func<LightningChart, Task> action, bool suspend)
    {
        try
        {
            if (suspend)
            {
                Suspend();
            }

            await action(_chart);
        }
        finally
        {
            if (suspend)
            {
                Resume();
            }
        }
    }

    private T CallWithChart<T>(Func<LightningChart, T> function, bool suspend)
    {
        try
        {
            if (suspend)
            {
                Suspend();
            }

            var result = function(_chart);
            return result;
        }
        finally
        {
            if (suspend)
            {
                Resume();
            }
        }
    }

    private async Task<T> CallWithChartAsync<T>(Func<LightningChart, Task<T>> function, bool suspend)
    {
        try
        {
            if (suspend)
            {
                Suspend();
            }

            var result = await function(_chart);
            return result;
        }
        finally
        {
            if (suspend)
            {
                Resume();
            }
        }
    }

    /// <summary>
    /// Configuration runs before the theme is applied, so SetTheme's background colors overwrite
    /// the transparent ones set by ConfigureChart.
    /// </summary>
    private void ConfigureChartInternal(LightningChart chart)
    {
        ConfigureChart(chart);

        SetTheme(
            chart,
            PaperStyle == PaperStyle.Light
                ? ThemeColors.Light
                : ThemeColors.Dark);
    }
}

/*
 * Defers creating a LightningChart until its host element is loaded, and destroys it 30 seconds
 * after the host unloads unless the host loads again first. The host's Loaded and Unloaded events
 * drive chart creation and a one-shot destroy timer. The chart is created hidden. The onLoad
 * callback and any queued UseChart actions run once the chart itself loads, and the chart becomes
 * visible after its first rendering. Chart creation, the callbacks and the pending queue run on
 * the dispatcher, and the timer callback is marshalled back through the dispatcher invoker.
 * Dispose detaches from the host and tears the chart down at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Arction.Wpf.Charting;
using EvsaLix.Extensions;

namespace EvsaLix.UI
{
    public sealed class LazyLightningChart : IDisposable
    {
        public LazyLightningChart(
            FrameworkElement host,
            Action<LightningChart> onCreate,
            Action<LightningChart> onDestroy,
            Action<LightningChart> onLoad,
            Boolean autoDestroy = true)
        {
            _host = host ?? throw new ArgumentNullException(nameof(host));
            _hostInvoker = new DispatcherInvoker(_host.Dispatcher);
            _onLoad = onLoad ?? throw new ArgumentNullException(nameof(onLoad));
            _autoDestroy = autoDestroy;
            _onCreate = onCreate ?? throw new ArgumentNullException(nameof(onCreate));
            _onDestroy = onDestroy ?? throw new ArgumentNullException(nameof(onDestroy));

            // Subscribing here means a host that is already loaded gets no chart until UseChart is
            // called or the host loads again.
            host.Loaded += WhenHostLoads;
            host.Unloaded += WhenHostUnloads;
        }

        public void Dispose()
        {
            // Unsubscribing first keeps a later host Loaded event from creating a new chart after
            // disposal.
            _host.Loaded -= WhenHostLoads;
            _host.Unloaded -= WhenHostUnloads;

            DisableDestroyTimer();
            DestroyChart();
        }

        public void UseChart(Action<LightningChart> action)
        {
            // If the host is not loaded and no chart exists, the action is dropped. If the chart
            // exists but has not loaded yet, the action is queued and replayed after onLoad.
            _hostInvoker.Invoke(() =>
            {
                if (_host.IsLoaded)
                    EnsureChartIsCreated();

                if (_chartProxy?.Chart == null)
                    return;

                if (_chartProxy.Chart.IsLoaded)
                    action(_chartProxy.Chart);
                else
                    _pending.Add(action);
            });
        }

        /// <summary>
        /// Runs either from Dispose or on a thread-pool thread as the destroy timer callback, which
        /// is why the work is marshalled to the dispatcher; a TaskCanceledException from the invoke
        /// is ignored.
        /// </summary>
        private void DestroyChart(Object state = null)
        {
            try
            {
                _hostInvoker.Invoke(() =>
                {
                    DisableDestroyTimer();

                    if (_chartProxy != null)
                    {
                        var proxy = _chartProxy;
                        var h = proxy.Chart;

                        LightningChartTrace.Source.Information(() => LightningChartTrace.GetLightningChartTrace(proxy, () => $"Destroying lazy lightning chart"));
                        LightningChartTrace.Source.Information(() => LightningChartTrace.GetLightningChartTrace(proxy, () => $"Lazy lightning chart calling onDestroy"));
                        // onDestroy sees the chart before the proxy disposes it, and clearing the
                        // field lets the next host load create a fresh chart.
                        _onDestroy(h);
                        _chartProxy.Dispose();
                        _chartProxy = null;
                    }
                });
            }
            catch (TaskCanceledException)
            { }
        }

        private void DisableDestroyTimer()
        {
            if (_destroyTimer != null)
            {
                _destroyTimer.Dispose();
                _destroyTimer = null;
            }
        }

        private void EnsureChartIsCreated()
        {
            if (_chartProxy != null)
                return;

            _chartProxy = LightningChartProvider.NewChart();
            LightningChartTrace.Source.Information(() => LightningChartTrace.GetLightningChartTrace(_chartProxy, () => $"Lazy lightning chart created for {HostName}"));

            //next line is absolutely necessary - if chart is not shown, chart.InitializeRenderingDevice fails:
            _chartProxy.Chart.Visibility = Visibility.Hidden;

            _chartProxy.Chart.Loaded += WhenChartLoads;
            LightningChartTrace.Source.Information(() => LightningChartTrace.GetLightningChartTrace(_chartProxy, () => $"Lazy lightning chart calling onCreate"));
            _onCreate(_chartProxy.Chart);
        }

        private void WhenChartLoads(Object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes this run once per chart. The work is deferred through the
            // dispatcher, so onLoad runs first, followed by the queued actions in the order they
            // were added.
            _chartProxy.Chart.Loaded -= WhenChartLoads;
            _chartProxy.Chart.Dispatcher.InvokeAsync(() =>
            {
                LightningChartTrace.Source.Information(() => LightningChartTrace.GetLightningChartTrace(_chartProxy, () => $"Lazy lightning chart calling onLoad"));
                _onLoad(_chartProxy.Chart);

                foreach (var f in _pending)
                {
                    f(_chartProxy.Chart);
                }

                _pending.Clear();
                // The chart stays hidden until its first AfterRendering, which makes it visible.
                _chartProxy.Chart.AfterRendering += WhenInitiallyRendered;
            });
        }

        private void WhenHostLoads(Object sender, RoutedEventArgs e)
        {
            LightningChartTrace.Source.Information(() => $"Lightning chart host {HostName} loaded");
            DisableDestroyTimer();
            EnsureChartIsCreated();
        }

        private void WhenHostUnloads(Object sender, RoutedEventArgs e)
        {
            LightningChartTrace.Source.Information(() => $"Lightning chart host {HostName} unloaded");
            DisableDestroyTimer();

            if (_autoDestroy)
                _destroyTimer = new Timer(DestroyChart, null, TimeSpan.FromSeconds(30d), Timeout.InfiniteTimeSpan);
        }

        private void WhenInitiallyRendered(Object sender, AfterRenderingEventArgs e)
        {
            _chartProxy.Chart.AfterRendering -= WhenInitiallyRendered;
            _chartProxy.Chart.Dispatcher.InvokeAsync(() => _chartProxy.Chart.Visibility = Visibility.Visible);
        }

        private readonly FrameworkElement               _host;
        private readonly DispatcherInvoker              _hostInvoker;
        private readonly Action<LightningChart>         _onCreate;
        private readonly Action<LightningChart>         _onDestroy;
        private readonly Action<LightningChart>         _onLoad;
        private readonly Boolean                        _autoDestroy;
        private LightningChartProxy                     _chartProxy;
        private Timer                                   _destroyTimer;
        private readonly List<Action<LightningChart>>   _pending = new List<Action<LightningChart>>();

        private String HostName => _host.GetType().Name;
    }
}

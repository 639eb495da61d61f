/*
 * Builds LightningChart instances with fixed render options and wraps each one in a
 * LightningChartProxy. The static constructor sets the deployment key once, before the first chart
 * of either kind is created. NewChart configures an on-screen live chart, and NewHeadlessChart
 * configures an off-screen one.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Arction.Wpf.Charting;

namespace EvsaLix.UI
{
    public static class LightningChartProvider
    {
        static LightningChartProvider()
        {
            Arction.Wpf.Charting.LightningChart.SetDeploymentKey(DEPLOYMENT_KEY);
        }

        public static LightningChartProxy NewChart()
        {
            LightningChartTrace.Source.Information(() => "Creating a new lightning chart");
            var chart = new Arction.Wpf.Charting.LightningChart
                        {
                            Focusable = false
                        };

            // Live updates are capped at 30 frames per second, nothing is redrawn on resize, and
            // the rendering device is recreated on resize.
            chart.ChartRenderOptions.HeadlessMode = false;
            chart.ChartRenderOptions.UpdateType = ChartUpdateTypes.Live;
            chart.ChartRenderOptions.FontsQuality = FontsRenderingQuality.OutlineClearType;
            chart.ChartRenderOptions.FrameRateLimit = 30;
            chart.ChartRenderOptions.UpdateOnResize = false;
            chart.ChartRenderOptions.UpdateOnResizeTimeInterval = 750; //NOTE: changing this resets the initialization status of the computer rendering engine
            chart.ChartRenderOptions.ForceDeviceCreateOnResize = true;
            
            var proxy = new LightningChartProxy(chart);
            return proxy;
        }

        public static LightningChartProxy NewHeadlessChart()
        {
            LightningChartTrace.Source.Information(() => "Creating a new headless lightning chart");
            var chart = new Arction.Wpf.Charting.LightningChart
                        {
                            Focusable = false
                        };

            chart.ChartRenderOptions.UpdateType = ChartUpdateTypes.UpdateOnEvent;  
            chart.ChartRenderOptions.UpdateOnResize = false;
            chart.ChartRenderOptions.UpdateOnResizeTimeInterval = 1500;
            chart.ChartRenderOptions.ForceDeviceCreateOnResize = true;
            // HeadlessMode makes the proxy constructor initialize the rendering device at once and
            // throw a GraphicsException if that fails; this chart updates only on events.
            chart.ChartRenderOptions.HeadlessMode = true;
            
            var proxy = new LightningChartProxy(chart);
            return proxy;
        }

        private const String                  DEPLOYMENT_KEY = "<LIGHTNINGCHART_DEPLOYMENT_KEY>";
    }
}

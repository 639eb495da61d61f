/*
 * Owns one LightningChart and gives it a process-wide numeric Id. It routes the chart's diagnostic
 * messages and rendering-engine reports to both the trace source and the shared application
 * logger. The constructor hooks ChartMessage and RenderingEngineChanged and, for headless charts,
 * initializes the rendering device immediately, throwing if that fails. Message severities map
 * onto logger levels, and the more severe ones also gather application, system and device
 * information. A fatal error writes that information to a support file. Failures while gathering
 * information or handling engine reports are swallowed.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using Arction.Wpf.Charting;
using EvsaLix.Diagnostics;
using EvsaLix.IO;
using EvsaLix.Extensions;

namespace EvsaLix.UI
{
    public sealed class LightningChartProxy : IDisposable
    {
        internal LightningChartProxy(LightningChart chart)
        {
            Chart = chart;

            chart.Options.ChartMessageMinimumLevel = MessageSeverity.Info;
            chart.ChartMessage += ChartMessageHandler;

            chart.RenderingEngineChanged += WhenRenderingEngineChanges;

            //try to initialize for headlessmode immediately as it is more convenient
            if (chart.ChartRenderOptions.HeadlessMode && !chart.InitializeRenderingDevice(true))
                throw new GraphicsException("The headless lightning chart failed to initialize the rendering device.");

            // Interlocked gives each successfully constructed proxy a unique Id across threads,
            // starting at "1". A headless chart whose device fails to initialize throws before
            // reaching this line and takes no number.
            Id = Interlocked.Increment(ref ChartCount).ToString(CultureInfo.InvariantCulture);
        }

        public LightningChart Chart { get; }

        /// <summary>
        /// Created lazily on first use and shared by all proxies.
        /// </summary>
        public static IAppLogger Logger => LazyLogger.Value;

        public String Id { get; }

        public void Dispose()
        {
            LightningChartTrace.Source.Information(() => LightningChartTrace.GetLightningChartTrace(this, () => $"Disposing chart"));
            Chart.ChartMessage -= ChartMessageHandler;
            // The message handler is detached before disposal, so messages raised while the chart
            // is disposed are no longer logged through this proxy.
            Chart?.Dispose();
        }

        /// <summary>
        /// Because the handler removes itself first, only the first engine change per proxy is
        /// reported. Each failed engine is logged as a warning, its exceptions as errors and its
        /// warnings as warnings, and then the new device info is written.
        /// </summary>
        private void WhenRenderingEngineChanges(RendererDeviceType rendererdevice, RenderDeviceInfo info, LightningChart chart, DateTime timestamp)
        {
            if (chart == null)
                return;

            try
            {
                //remove handler to avoid possibility of infinite loop
                chart.RenderingEngineChanged -= WhenRenderingEngineChanges;

                // Read initialization status
                var initResults = chart.GetLastEngineInitResults();

                // Check if chart is initialized successfully
                var failedList = initResults.Where(r => !r.Success);

                foreach (var result in failedList)
                {
                    WriteChartWarning($"Initialization of DirectX engine {result.DeviceType} for lightning chart failed");
                    foreach (var exception in result.Exceptions)
                    {
                        LightningChartTrace.Source.Error(() => LightningChartTrace.GetLightningChartTrace(this, () => $"Initialization failures {exception}"));
                        Logger.Error(exception, "Initialization failure");
                    }
                    foreach (var initWarning in result.Warnings)
                    {
                        WriteChartWarning(initWarning.ToString());
                    }
                }

                WriteChartInformation(chart.ChartRenderOptions.HeadlessMode
                    ? $"Chart rendering engine changed for headless lightning chart: {info}"
                    : $"Chart rendering engine changed for visible lightning chart: {info}");
            }
            catch
            {
                //swallow to avoid crash here
            }
        }

        private void WriteChartInformation(String message)
        {
            LightningChartTrace.Source.Information(() => LightningChartTrace.GetLightningChartTrace(this, () => message));
            Logger.Information(message);
        }

        private void WriteChartWarning(String message)
        {
            LightningChartTrace.Source.Warning(() => LightningChartTrace.GetLightningChartTrace(this, () => message));
            Logger.Warning(message);
        }

        /// <summary>
        /// Gathers one category of information for the chart and logs it as an error. Any failure
        /// during gathering or logging is swallowed, so the remaining categories in the Critical
        /// case still run.
        /// </summary>
        private void WriteApplicationInformationError(ChartMessageInfo info, ChartTools.GatherDataOptions options)
        {
            try
            {
                string infoString = ChartTools.GatherApplicationInformation(options, info.Chart, null, null);
                LightningChartTrace.Source.Error(() => LightningChartTrace.GetLightningChartTrace(this, () => infoString));
                Logger.Error(infoString);
            }
            catch
            {
            }
        }

        // Receiving ChartGUI messages.
        private void ChartMessageHandler(ChartMessageInfo info)
        {
            // Verbose and Warning messages pass straight through. Info messages whose type is also
            // Info are demoted to verbose, while other Info types stay informational.
            switch (info.MessageSeverity)
            {
                case MessageSeverity.Verbose:
                    LightningChartTrace.Source.Verbose(() => LightningChartTrace.GetLightningChartTrace(this, () => CombineMessage(info)));
                    Logger.Debug(CombineMessage(info));
                    break;

                case MessageSeverity.Info:
                    if (info.MessageType != MessageType.Info)
                    {
                        LightningChartTrace.Source.Information(() => LightningChartTrace.GetLightningChartTrace(this, () => CombineMessage(info)));
                        Logger.Information(CombineMessage(info));
                    }
                    else
                    {
                        LightningChartTrace.Source.Verbose(() => LightningChartTrace.GetLightningChartTrace(this, () => CombineMessage(info)));
                        Logger.Verbose(CombineMessage(info));
                    }

                    break;

                case MessageSeverity.Warning:
                    LightningChartTrace.Source.Warning(() => LightningChartTrace.GetLightningChartTrace(this, () => CombineMessage(info)));
                    Logger.Warning(CombineMessage(info));
                    break;

                case MessageSeverity.Error:
                    try
                    {
                        // An Error message logs gathered application data at warning level rather
                        // than the message text itself.
                        string infoString = ChartTools.GatherApplicationInformation(ChartTools.GatherDataOptions.ApplicationData, info.Chart, null, null);
                        LightningChartTrace.Source.Warning(() => LightningChartTrace.GetLightningChartTrace(this, () => infoString));
                        Logger.Warning(infoString);
                    }
                    catch
                    {
                    }

                    break;

                case MessageSeverity.Critical:
                    // Four separate calls, each guarded on its own, so one category failing does
                    // not stop the others.
                    WriteApplicationInformationError(info, ChartTools.GatherDataOptions.ApplicationData);
                    WriteApplicationInformationError(info, ChartTools.GatherDataOptions.operatingSystemData);
                    WriteApplicationInformationError(info, ChartTools.GatherDataOptions.devicesData);
                    WriteApplicationInformationError(info, ChartTools.GatherDataOptions.Executable);
                    break;

                case MessageSeverity.FatalError:
                    try
                    {
                        //Write support info to file
                        var path = new FilePath(@"C:\ProgramData\Fenreria\LightningChart\LCUsupportInfo.txt");
                        // The target directory is touched before gathering so the support file can
                        // be written there. Every category, including engine init status, goes
                        // into that one file.
                        path.Directory.Touch();
                        ChartTools.GatherApplicationInformation(
                            ChartTools.GatherDataOptions.ApplicationData | ChartTools.GatherDataOptions.operatingSystemData | ChartTools.GatherDataOptions.Executable |
                            ChartTools.GatherDataOptions.devicesData | ChartTools.GatherDataOptions.engineInitStatus, info.Chart, (String)path.Directory, path.FileName);
                    }
                    catch
                    {
                    }

                    break;
            }
        }

        private String CombineMessage(ChartMessageInfo info)
        {
            // The stack trace and internal error are appended only when an internal error is
            // present. Otherwise the message is the timestamp and description, then source and
            // details on separate lines.
            if (info.InternalError != null)
            {
                return $"{info.TimeStamp}: {info.Description}{Environment.NewLine}{info.Source}{Environment.NewLine}{info.Details}{Environment.NewLine}{info.StackTrace}{Environment.NewLine}{info.InternalError}";
            }

            return $"{info.TimeStamp}: {info.Description}{Environment.NewLine}{info.Source}{Environment.NewLine}{info.Details}";
        }

        /// <summary>
        /// Incremented only through Interlocked in the constructor.
        /// </summary>
        private static Int64 ChartCount;

        private static readonly Lazy<IAppLogger> LazyLogger = new Lazy<IAppLogger>(() => AppLogger.DefaultFactory.CreateLogger<LightningChartProxy>());
    }
}

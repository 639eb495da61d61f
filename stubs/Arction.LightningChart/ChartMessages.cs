// Stands in for Arction LightningChart for WPF: chart messages, the rendering device report and
// the support-information tool.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Arction.Wpf.Charting
{
    /// <summary>A message the chart sends to its ChartMessage listeners.</summary>
    public class ChartMessageInfo
    {
        public MessageSeverity MessageSeverity { get; set; }

        public MessageType MessageType { get; set; }

        public LightningChart Chart { get; set; }

        public Exception InternalError { get; set; }

        public DateTime TimeStamp { get; set; }

        public string Description { get; set; }

        public string Source { get; set; }

        public string Details { get; set; }

        public string StackTrace { get; set; }
    }

    /// <summary>Describes a rendering device.</summary>
    public class RenderDeviceInfo
    {
        internal static readonly RenderDeviceInfo Blank = new RenderDeviceInfo("Blank renderer (stand-in: draws nothing)");

        private readonly string _description;

        private RenderDeviceInfo(string description)
        {
            _description = description;
        }

        public override string ToString()
        {
            return _description;
        }
    }

    /// <summary>How the creation of one rendering device went.</summary>
    public class EngineInitResult
    {
        internal EngineInitResult(RendererDeviceType deviceType, bool success)
        {
            DeviceType = deviceType;
            Success = success;
        }

        public RendererDeviceType DeviceType { get; }

        public bool Success { get; }

        public IList<Exception> Exceptions { get; } = new List<Exception>();

        public IList<string> Warnings { get; } = new List<string>();
    }

    public static class ChartTools
    {
        [Flags]
        public enum GatherDataOptions
        {
            ApplicationData = 1,
            operatingSystemData = 2,
            devicesData = 4,
            Executable = 8,
            engineInitStatus = 16
        }

        /// <summary>
        /// Gathers the asked information as text; with a directory and file name it is also
        /// written to that file.
        /// </summary>
        public static string GatherApplicationInformation(GatherDataOptions options, LightningChart chart, string directory, string fileName)
        {
            var text = new StringBuilder();

            if (options.HasFlag(GatherDataOptions.ApplicationData))
            {
                text.AppendLine($"Application: {AppDomain.CurrentDomain.FriendlyName}, CLR {Environment.Version}, {(Environment.Is64BitProcess ? "64" : "32")}-bit process");
            }

            if (options.HasFlag(GatherDataOptions.operatingSystemData))
            {
                text.AppendLine($"Operating system: {Environment.OSVersion}, {(Environment.Is64BitOperatingSystem ? "64" : "32")}-bit, {Environment.ProcessorCount} processors");
            }

            if (options.HasFlag(GatherDataOptions.devicesData))
            {
                // The devices section here always reports the fixed blank device of this stub,
                // which draws nothing; LightningChart instead describes the graphics device it
                // actually renders with.
                text.AppendLine($"Rendering device: {RenderDeviceInfo.Blank}");
            }

            if (options.HasFlag(GatherDataOptions.Executable))
            {
                text.AppendLine($"Executable: {Assembly.GetEntryAssembly()?.Location}");
            }

            if (options.HasFlag(GatherDataOptions.engineInitStatus) && chart != null)
            {
                foreach (var result in chart.GetLastEngineInitResults())
                {
                    text.AppendLine($"Engine {result.DeviceType}: {(result.Success ? "initialized" : "failed")}");
                    result.Exceptions.ToList().ForEach(e => text.AppendLine("  " + e.Message));
                    result.Warnings.ToList().ForEach(w => text.AppendLine("  " + w));
                }
            }

            var info = text.ToString();

            if (directory != null && fileName != null)
            {
                File.WriteAllText(Path.Combine(directory, fileName), info);
            }

            return info;
        }
    }
}

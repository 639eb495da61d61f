using Serilog;
using Serilog.Events;
using System;

namespace DriverManager
{
    public static class SerilogFactory
    {
        /// <summary>
        /// ThreadId:D4 pads to four digits, so thread 7 is written as 0007.
        /// </summary>
        const string DefaultOutputTemplate = "[{Timestamp:yyyyMMdd:HH:mm:ss.fff}][{Level}][{ThreadId:D4}][{SourceContext}] {Message}{NewLine}{Exception}";
        /// <summary>
        /// 200 × 1024 × 1024 bytes.
        /// </summary>
        const int DefaultFileSizeLimit = 209715200; // 200MB
        /// <summary>
        /// Only the 15 newest files are kept; older ones are deleted on roll.
        /// </summary>
        const int DefaultRetainedFileCount = 15; // 15 files; NOTE: 15 most recent wins.

        /// <summary>
        /// Build a Serilog asynchronus logger.
        /// </summary>
        /// <param name="logNameTemplate"></param>
        /// <param name="outputTemplate"></param>
        /// <param name="fileSizeLimit"></param>
        /// <param name="retainedFileCountLimit"></param>
        /// <returns></returns>
        public static ILogger BuildLogger(string logNameTemplate, 
                                          string outputTemplate = DefaultOutputTemplate,
                                          int? fileSizeLimit = DefaultFileSizeLimit,
                                          int retainedFileCountLimit = DefaultRetainedFileCount)
        {
            var levelSwitch = new Serilog.Core.LoggingLevelSwitch(LogEventLevel.Information);
            var logger = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(levelSwitch)
                .Enrich.WithThreadId()
                .Enrich.WithProcessId()
                .Enrich.WithProperty("SourceContext", "Global")
                .WriteTo.Async(a => a.RollingFile(logNameTemplate, outputTemplate: outputTemplate,
                    fileSizeLimitBytes: fileSizeLimit, retainedFileCountLimit: retainedFileCountLimit))
                .CreateLogger();
            // Also set as the static Log.Logger, so static Log calls write to the same files and
            // Log.CloseAndFlush closes them (a ForContext child would not dispose the sinks).
            Log.Logger = logger;
            return logger;
        }
    }
}

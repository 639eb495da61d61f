/*
 * Provides a replaceable global logger factory whose default makes loggers that prefix each
 * message with a category, the type argument's short name, and write it to
 * System.Diagnostics.Trace at a matching level.
 */
using System;
using System.Diagnostics;

namespace EvsaLix.Diagnostics
{
    /// <summary>
    /// The logger factory for code that is not given one; by default its loggers write to
    /// <see cref="Trace"/>, and the application may replace it with its own.
    /// </summary>
    public static class AppLogger
    {
        public static IAppLoggerFactory DefaultFactory { get; set; } = new TraceLoggerFactory();

        private sealed class TraceLoggerFactory : IAppLoggerFactory
        {
            /// <summary>
            /// Only the type's short name is used, so same-named types in different namespaces
            /// share a category.
            /// </summary>
            public IAppLogger CreateLogger<T>() => new TraceLogger(typeof(T).Name);
        }

        private sealed class TraceLogger : IAppLogger
        {
            private readonly string _category;

            public TraceLogger(string category)
            {
                _category = category;
            }

            public void Error(Exception exception, string message) => Trace.TraceError($"{_category}: {message}{Environment.NewLine}{exception}");

            /// <summary>
            /// The template is written unchanged and the property values are dropped, so "{File}"
            /// appears literally in the trace.
            /// </summary>
            public void Error(Exception exception, string messageTemplate, params object[] propertyValues) => Error(exception, messageTemplate);

            public void Error(string message) => Trace.TraceError($"{_category}: {message}");

            public void Error(string messageTemplate, params object[] propertyValues) => Error(messageTemplate);

            public void Warning(string message) => Trace.TraceWarning($"{_category}: {message}");

            public void Information(string message) => Trace.TraceInformation($"{_category}: {message}");

            /// <summary>
            /// Debug and Verbose have no Trace method of their own, so they are written as plain
            /// lines with the level as the line's category.
            /// </summary>
            public void Debug(string message) => Trace.WriteLine($"{_category}: {message}", "Debug");

            public void Verbose(string message) => Trace.WriteLine($"{_category}: {message}", "Verbose");
        }
    }
}

/*
 * Adapts each IAppLogger call one-to-one onto a Serilog logger that is bound once, in the
 * constructor, to T as its source context. Arguments pass through unchanged, so Serilog renders
 * the message templates and their property values.
 */
using System;
using EvsaLix.Diagnostics;
using Serilog;

namespace EvsaLix.Composition
{
    /// <summary>
    /// The application log of <typeparamref name="T"/>: writes to the program's Serilog logger
    /// with T as the source context.
    /// </summary>
    public sealed class SerilogAppLogger<T> : IAppLogger
    {
        private readonly ILogger _logger;

        public SerilogAppLogger(ILogger logger)
        {
            // ForContext gives a new logger carrying T, so one shared logger can back an instance
            // for every consuming class.
            _logger = (logger ?? throw new ArgumentNullException(nameof(logger))).ForContext<T>();
        }

        public void Error(Exception exception, string message) => _logger.Error(exception, message);

        /// <summary>
        /// Serilog fills the template's placeholders from propertyValues in order.
        /// </summary>
        public void Error(Exception exception, string messageTemplate, params object[] propertyValues) => _logger.Error(exception, messageTemplate, propertyValues);

        public void Error(string message) => _logger.Error(message);

        public void Error(string messageTemplate, params object[] propertyValues) => _logger.Error(messageTemplate, propertyValues);

        public void Warning(string message) => _logger.Warning(message);

        public void Information(string message) => _logger.Information(message);

        public void Debug(string message) => _logger.Debug(message);

        public void Verbose(string message) => _logger.Verbose(message);
    }
}

/*
 * Wraps a TraceSource so messages are passed as functions and built only when the source's switch
 * lets their level through, keeping formatting off the path of filtered messages.
 */
using System;
using System.Diagnostics;

namespace EvsaLix.Diagnostics
{
    /// <summary>
    /// Writes to a trace source; a message is built only when the source traces its level.
    /// </summary>
    public sealed class TraceHelper
    {
        private readonly TraceSource _source;

        public TraceHelper(TraceSource source)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
        }

        public void Error(Func<string> message) => Write(TraceEventType.Error, message);

        public void Warning(Func<string> message) => Write(TraceEventType.Warning, message);

        public void Information(Func<string> message) => Write(TraceEventType.Information, message);

        public void Verbose(Func<string> message) => Write(TraceEventType.Verbose, message);

        private void Write(TraceEventType eventType, Func<string> message)
        {
            if (_source.Switch.ShouldTrace(eventType))
            {
                // Every event is written with id 0, so listeners can tell events apart only by
                // level and text.
                _source.TraceEvent(eventType, 0, message());
            }
        }
    }
}

/*
 * Profiles one raw-data handler against the shared RawDataEventSource. Construction creates the
 * "<name>-time" counter and emits the added event, Begin and End bracket one handling call and
 * record its duration in milliseconds, and Dispose emits the removed event.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Tracing;

namespace EvsaLix.Profiling
{
    public sealed class RawDataHandlerEventSource : IDisposable
    {
        private readonly string _handlerName;
        private readonly RawDataEventSource _eventSource;

        private readonly EventCounter _handlerTimeCounter;
        private readonly Stopwatch _handlerTimeStopwatch;

        internal RawDataHandlerEventSource ( string handlerName, RawDataEventSource eventSource )
        {
            _handlerName = handlerName;
            _eventSource = eventSource;

            _handlerTimeCounter = new EventCounter ( handlerName + "-time", eventSource );
            _handlerTimeStopwatch = new Stopwatch ();

            eventSource.RawDataHandlerAdded ( handlerName );
        }

        public void Dispose ()
        {
            _eventSource.RawDataHandlerRemoved ( _handlerName );
        }

        public void Begin ()
        {
            // Begin must precede End, since End reads the stopwatch restarted here; a later Begin
            // discards any unfinished measurement.
            _handlerTimeStopwatch.Restart ();
            _eventSource.RawDataHandlerBegin ( _handlerName );
        }

        public void End ()
        {
            _handlerTimeStopwatch.Stop ();
            _handlerTimeCounter.WriteMetric ( ( float ) _handlerTimeStopwatch.Elapsed.TotalMilliseconds );
            _eventSource.RawDataHandlerEnd ( _handlerName );
        }
    }
}

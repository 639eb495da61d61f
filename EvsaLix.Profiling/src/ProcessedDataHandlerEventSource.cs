/*
 * Wraps one processed-data handler's profiling. The constructor creates a per-handler EventCounter
 * and emits the added event on the shared ProcessorEventSource. Begin and End bracket one handling
 * call, and Dispose emits the removed event.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Tracing;

namespace EvsaLix.Profiling
{
    public sealed class ProcessedDataHandlerEventSource : IDisposable
    {
        private readonly string _handlerName;
        private readonly ProcessorEventSource _eventSource;

        private readonly EventCounter _handlerTimeCounter;
        private readonly Stopwatch _handlerTimeStopwatch;

        internal ProcessedDataHandlerEventSource ( string handlerName, ProcessorEventSource eventSource )
        {
            _handlerName = handlerName;
            _eventSource = eventSource;

            // The counter name appends "-time" to the handler name, so a handler named Sorter
            // reports as "Sorter-time".
            _handlerTimeCounter = new EventCounter ( handlerName + "-time", eventSource );
            _handlerTimeStopwatch = new Stopwatch ();

            eventSource.ProcessedDataHandlerAdded ( handlerName );
        }

        public void Dispose ()
        {
            _eventSource.ProcessedDataHandlerRemoved ( _handlerName );
        }

        public void Begin ()
        {
            _handlerTimeStopwatch.Restart ();
            _eventSource.ProcessedDataHandlerBegin ( _handlerName );
        }

        public void End ()
        {
            // End must follow Begin, because the elapsed milliseconds since the Restart in Begin
            // become one metric sample.
            _handlerTimeStopwatch.Stop ();
            _handlerTimeCounter.WriteMetric ( ( float ) _handlerTimeStopwatch.Elapsed.TotalMilliseconds );
            _eventSource.ProcessedDataHandlerEnd ( _handlerName );
        }
    }
}

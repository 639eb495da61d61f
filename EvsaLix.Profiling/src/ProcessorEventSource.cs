/*
 * Defines the processor-side EventSource, exposed as the singleton Log. It emits start/stop events
 * for raw-data processing, for sending processed data and for each handler's work, plus events for
 * buffering, dropping and handler registration. Processing and sending each pair a Stopwatch with
 * an EventCounter: the Begin method restarts the stopwatch and the End method writes the elapsed
 * milliseconds as a counter sample, so each Begin must be followed by its End. Per-handler timing
 * is delegated to ProcessedDataHandlerEventSource objects created by NewHandlerSource, which call
 * back into the internal handler events here.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Tracing;

namespace EvsaLix.Profiling
{
    /// <summary>
    /// The Name is the provider name that listeners enable. No Guid is given, so EventSource
    /// derives one from that name.
    /// </summary>
    [EventSource ( Name = "EvsaLix.Profiling.Processor" )]
    public sealed class ProcessorEventSource : EventSource
    {
        /// <summary>
        /// This single shared instance is created on first access to the type, and the handler
        /// sources built by NewHandlerSource report through the instance that created them.
        /// </summary>
        public static ProcessorEventSource Log { get; } = new ProcessorEventSource ();

        private readonly EventCounter _processingTimeCounter;
        private readonly Stopwatch _processingTimeStopwatch;

        private readonly EventCounter _sendingTimeCounter;
        private readonly Stopwatch _sendingTimeStopwatch;

        public ProcessorEventSource ()
        {
            // The counters are registered against this source, so they are published only to
            // listeners of this provider.
            _processingTimeCounter = new EventCounter ( "processing-time", this );
            _processingTimeStopwatch = new Stopwatch ();

            _sendingTimeCounter = new EventCounter ( "processed-data-send-time", this );
            _sendingTimeStopwatch = new Stopwatch ();
        }

        /// <summary>
        /// Keyword values are distinct bits so they can be combined with |, as the send events do
        /// with Processor | Delivery (value 3). Enabling either bit delivers those events.
        /// </summary>
        public static class Keywords
        {
            public const EventKeywords Processor = ( EventKeywords ) 1;
            public const EventKeywords Delivery = ( EventKeywords ) 2;
            public const EventKeywords Handler = ( EventKeywords ) 4;
        }

        /// <summary>
        /// Task values group Start and Stop opcodes, so a Start event can be matched to its Stop by
        /// task.
        /// </summary>
        public static class Task
        {
            public const EventTask ProcessData = ( EventTask ) 1;
            public const EventTask HandleProcessedData = ( EventTask ) 2;
            public const EventTask SendProcessedData = ( EventTask ) 4;
        }

        /// <summary>
        /// The eventId in each Event attribute must equal the id passed to WriteEvent or
        /// WriteEventCore in the method body, or EventSource reports a mismatch.
        /// </summary>
        [Event ( eventId: 1,
            Level = EventLevel.Informational,
            Opcode = EventOpcode.Start,
            Task = Task.ProcessData,
            Keywords = Keywords.Processor,
            Message = "Processing raw data" )]
        public void ProcessingBegin ()
        {
            // The stopwatch is restarted before the enabled check, so the time measured by
            // ProcessingEnd doesn't depend on whether events are enabled at this call.
            _processingTimeStopwatch.Restart ();

            if ( !IsEnabled () )
            {
                return;
            }

            WriteEvent ( 1 );
        }

        [Event ( eventId: 2,
            Level = EventLevel.Informational,
            Opcode = EventOpcode.Stop,
            Task = Task.ProcessData,
            Keywords = Keywords.Processor,
            Message = "Raw data processing complete" )]
        public void ProcessingEnd ()
        {
            _processingTimeStopwatch.Stop ();
            // Elapsed time is recorded in milliseconds as a float, so 12.5 ms becomes the sample
            // 12.5f.
            _processingTimeCounter.WriteMetric ( ( float ) _processingTimeStopwatch.Elapsed.TotalMilliseconds );

            if ( !IsEnabled () )
            {
                return;
            }

            WriteEvent ( 2 );
        }

        [Event ( eventId: 3,
            Level = EventLevel.Informational,
            Opcode = EventOpcode.Start,
            Task = Task.SendProcessedData,
            Keywords = Keywords.Processor | Keywords.Delivery,
            Message = "Sending processed data" )]
        public void ProcessedDataSendBegin ()
        {
            // This restart is paired with the Stop in ProcessedDataSendEnd and feeds the
            // processed-data-send-time counter.
            _sendingTimeStopwatch.Restart ();

            if ( !IsEnabled () )
            {
                return;
            }

            WriteEvent ( 3 );
        }

        [Event ( eventId: 4,
            Level = EventLevel.Informational,
            Opcode = EventOpcode.Stop,
            Task = Task.SendProcessedData,
            Keywords = Keywords.Processor | Keywords.Delivery,
            Message = "Processed data sent" )]
        public void ProcessedDataSendEnd ()
        {
            _sendingTimeStopwatch.Stop ();
            _sendingTimeCounter.WriteMetric ( ( float ) _sendingTimeStopwatch.Elapsed.TotalMilliseconds );

            if ( !IsEnabled () )
            {
                return;
            }

            WriteEvent ( 4 );
        }

        [Event ( eventId: 5,
            Level = EventLevel.Informational,
            Opcode = EventOpcode.Start,
            Task = Task.HandleProcessedData,
            Keywords = Keywords.Handler,
            Message = "Handling processed data" )]
        internal void ProcessedDataHandlerBegin ( string handler )
        {
            // Handler-name events carry one string payload, built by hand and written with
            // WriteEventCore.
            if ( !IsEnabled () )
            {
                return;
            }

            unsafe
            {
                // Pinning the string gives a pointer to its UTF-16 characters followed by a null
                // terminator, and the size counts that terminator. For example, "Sorter" has 6
                // chars and is sent as (6 + 1) * 2 = 14 bytes, while an empty name sends only the
                // 2-byte terminator.
                fixed (char* p = handler)
                {
                    EventData* data = stackalloc EventData [ 1 ];
                    data[ 0 ].DataPointer = ( IntPtr ) p;
                    data[ 0 ].Size = ( handler.Length + 1 ) * 2;
                    WriteEventCore ( 5, 1, data );
                }
            }
        }

        [Event ( eventId: 6,
            Level = EventLevel.Informational,
            Opcode = EventOpcode.Stop,
            Task = Task.HandleProcessedData,
            Keywords = Keywords.Handler,
            Message = "Processed data handled" )]
        internal void ProcessedDataHandlerEnd ( string handler )
        {
            if ( !IsEnabled () )
            {
                return;
            }

            unsafe
            {
                fixed (char* p = handler)
                {
                    EventData* data = stackalloc EventData [ 1 ];
                    data[ 0 ].DataPointer = ( IntPtr ) p;
                    data[ 0 ].Size = ( handler.Length + 1 ) * 2;
                    WriteEventCore ( 6, 1, data );
                }
            }
        }

        [Event ( eventId: 7,
            Level = EventLevel.Informational,
            Opcode = EventOpcode.Receive,
            Task = Task.ProcessData,
            Keywords = Keywords.Processor,
            Message = "Raw data buffered for processing" )]
        public void RawDataBuffered ()
        {
            if ( !IsEnabled () )
            {
                return;
            }

            WriteEvent ( 7 );
        }

        [Event ( eventId: 8,
            Level = EventLevel.Informational,
            Opcode = EventOpcode.Receive,
            Task = Task.ProcessData,
            Keywords = Keywords.Processor,
            Message = "Raw data removed from buffer to be processed" )]
        public void RawDataUnBuffered ()
        {
            if ( !IsEnabled () )
            {
                return;
            }

            WriteEvent ( 8 );
        }

        /// <summary>
        /// Registration events have no opcode, so they stand alone rather than forming a start/stop
        /// pair like the handler's Begin and End events.
        /// </summary>
        [Event ( eventId: 9,
            Level = EventLevel.Informational,
            Task = Task.HandleProcessedData,
            Keywords = Keywords.Handler,
            Message = "Added processed data handler" )]
        internal void ProcessedDataHandlerAdded ( string handler )
        {
            if ( !IsEnabled () )
            {
                return;
            }

            unsafe
            {
                fixed (char* p = handler)
                {
                    EventData* data = stackalloc EventData [ 1 ];
                    data[ 0 ].DataPointer = ( IntPtr ) p;
                    data[ 0 ].Size = ( handler.Length + 1 ) * 2;
                    WriteEventCore ( 9, 1, data );
                }
            }
        }

        [Event ( eventId: 10,
            Level = EventLevel.Informational,
            Task = Task.HandleProcessedData,
            Keywords = Keywords.Handler,
            Message = "Removed processed data handler" )]
        internal void ProcessedDataHandlerRemoved ( string handler )
        {
            if ( !IsEnabled () )
            {
                return;
            }

            unsafe
            {
                fixed (char* p = handler)
                {
                    EventData* data = stackalloc EventData [ 1 ];
                    data[ 0 ].DataPointer = ( IntPtr ) p;
                    data[ 0 ].Size = ( handler.Length + 1 ) * 2;
                    WriteEventCore ( 10, 1, data );
                }
            }
        }

        [Event ( eventId: 11,
            Level = EventLevel.Informational,
            Task = Task.ProcessData,
            Keywords = Keywords.Processor,
            Message = "Raw data dropped" )]
        public void RawDataDropped ()
        {
            if ( !IsEnabled () )
            {
                return;
            }

            WriteEvent ( 11 );
        }

        /// <summary>
        /// Unwraps isolator and initializer wrappers recursively so that events and the counter are
        /// named after the innermost handler's type. For example, an isolator around an initializer
        /// around SortHandler yields "SortHandler" and the counter "SortHandler-time". Any other
        /// handler is named by its own runtime type name.
        /// </summary>
        public ProcessedDataHandlerEventSource NewHandlerSource ( IProcessedDataHandler handler )
        {
            switch ( handler )
            {
                case ProcessedDataHandlerIsolator isolator:
                    return NewHandlerSource ( isolator._handler );

                case ProcessedDataHandlerInitializer intializer:
                    return NewHandlerSource ( intializer._handler );

                default:
                    return new ProcessedDataHandlerEventSource ( handler.GetType ().Name, this );
            }
        }
    }
}

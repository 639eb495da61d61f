/*
 * Defines the raw-data EventSource, exposed as the singleton Log. It emits start/stop events
 * around sending raw data and around each handler's work, plus handler added and removed events.
 * Sending is timed by a Stopwatch feeding the raw-data-send-time EventCounter, so RawDataSendBegin
 * must precede RawDataSendEnd. Per-handler timing lives in RawDataHandlerEventSource objects from
 * NewHandlerSource, which call the internal handler events here with the handler's name.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Tracing;

namespace EvsaLix.Profiling
{
    /// <summary>
    /// Unlike the processor source, this provider's Guid is set explicitly instead of being derived
    /// from the name.
    /// </summary>
    [EventSource ( Name = "EvsaLix.Profiling.RawData", Guid = "AB9E15F7-1272-4EA3-97C2-3DE290D2ECBF" )]
    public sealed class RawDataEventSource : EventSource
    {
        public static RawDataEventSource Log { get; } = new RawDataEventSource ();

        private readonly EventCounter _sendingTimeCounter;
        private readonly Stopwatch _sendingTimeStopwatch;

        public RawDataEventSource ()
        {
            _sendingTimeCounter = new EventCounter ( "raw-data-send-time", this );
            _sendingTimeStopwatch = new Stopwatch ();
        }

        /// <summary>
        /// Keywords are distinct bits, and the send events combine RawData | Delivery (value 3), so
        /// enabling either keyword delivers them.
        /// </summary>
        public static class Keywords
        {
            public const EventKeywords RawData = ( EventKeywords ) 1;
            public const EventKeywords Delivery = ( EventKeywords ) 2;
            public const EventKeywords Handler = ( EventKeywords ) 4;
        }

        public static class Task
        {
            public const EventTask HandleRawData = ( EventTask ) 1;
            public const EventTask SendRawData = ( EventTask ) 2;
        }

        [Event ( eventId: 1,
            Level = EventLevel.Informational,
            Opcode = EventOpcode.Start,
            Task = Task.SendRawData,
            Keywords = Keywords.RawData | Keywords.Delivery,
            Message = "Sending raw data" )]
        public void RawDataSendBegin ()
        {
            // The stopwatch is restarted before the enabled check, so the time measured by
            // RawDataSendEnd doesn't depend on whether a listener is attached.
            _sendingTimeStopwatch.Restart ();

            if ( !IsEnabled () )
            {
                return;
            }

            WriteEvent ( 1 );
        }

        [Event ( eventId: 2,
            Level = EventLevel.Informational,
            Opcode = EventOpcode.Stop,
            Task = Task.SendRawData,
            Keywords = Keywords.RawData | Keywords.Delivery,
            Message = "Raw data sent" )]
        public void RawDataSendEnd ()
        {
            _sendingTimeStopwatch.Stop ();
            // Writes the elapsed milliseconds since RawDataSendBegin as one sample of
            // raw-data-send-time.
            _sendingTimeCounter.WriteMetric ( ( float ) _sendingTimeStopwatch.Elapsed.TotalMilliseconds );

            if ( !IsEnabled () )
            {
                return;
            }

            WriteEvent ( 2 );
        }

        /// <summary>
        /// Registration events carry no opcode, while the Begin and End events below use Start and
        /// Stop under the same HandleRawData task.
        /// </summary>
        [Event ( eventId: 3,
            Level = EventLevel.Informational,
            Task = Task.HandleRawData,
            Keywords = Keywords.Handler,
            Message = "Added raw data handler" )]
        internal void RawDataHandlerAdded ( string handler )
        {
            if ( !IsEnabled () )
            {
                return;
            }

            unsafe
            {
                // The payload is the pinned name's UTF-16 characters plus the null terminator, so
                // "Parser" is (6 + 1) * 2 = 14 bytes. The id passed to WriteEventCore must match
                // the attribute's eventId.
                fixed (char* p = handler)
                {
                    EventData* data = stackalloc EventData [ 1 ];
                    data[ 0 ].DataPointer = ( IntPtr ) p;
                    data[ 0 ].Size = ( handler.Length + 1 ) * 2;
                    WriteEventCore ( 3, 1, data );
                }
            }
        }

        [Event ( eventId: 4,
            Level = EventLevel.Informational,
            Task = Task.HandleRawData,
            Keywords = Keywords.Handler,
            Message = "Removed raw data handler" )]
        internal void RawDataHandlerRemoved ( string handler )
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
                    WriteEventCore ( 4, 1, data );
                }
            }
        }

        [Event ( eventId: 5,
            Level = EventLevel.Informational,
            Opcode = EventOpcode.Start,
            Task = Task.HandleRawData,
            Keywords = Keywords.Handler,
            Message = "Handling raw data" )]
        internal void RawDataHandlerBegin ( string handler )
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
                    WriteEventCore ( 5, 1, data );
                }
            }
        }

        [Event ( eventId: 6,
            Level = EventLevel.Informational,
            Opcode = EventOpcode.Stop,
            Task = Task.HandleRawData,
            Keywords = Keywords.Handler,
            Message = "Raw data handled" )]
        internal void RawDataHandlerEnd ( string handler )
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

        /// <summary>
        /// Skips RawDataHandlerIsolator wrappers recursively so that events and the
        /// "&lt;name&gt;-time" counter use the wrapped handler's type name. Every other handler is
        /// named by its own runtime type.
        /// </summary>
        public RawDataHandlerEventSource NewHandlerSource ( IRawDataHandler handler )
        {
            switch ( handler )
            {
                case RawDataHandlerIsolator isolator:
                    return NewHandlerSource ( isolator._handler );

                default:
                    return new RawDataHandlerEventSource ( handler.GetType ().Name, this );
            }
        }
    }
}

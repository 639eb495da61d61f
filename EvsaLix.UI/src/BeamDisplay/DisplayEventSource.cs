/*
 * Publishes tracing for beam display rendering. A shared EventSource writes one-string events for
 * adapter and display lifetime, and start/stop pairs around updates, palette creation and bitmap
 * creation. Per-adapter and per-display helpers, made by the factory methods, keep the display
 * name and time each phase with a stopwatch. They report the milliseconds to an EventCounter named
 * after the display and raise the matching start and stop events. A helper raises its added event
 * when it is constructed and its removed event on Dispose, and callers bracket each phase with a
 * Begin call followed by the matching End call.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Tracing;

namespace EvsaLix.UI.BeamDisplay
{
    [EventSource(Name = "EvsaLix.UI.BeamDisplay")]
    public class DisplayEventSource : EventSource
    {
        /// <summary>
        /// Shared instance for callers. The helpers write through whichever source created them.
        /// </summary>
        public static DisplayEventSource Log { get; } = new DisplayEventSource();

        public static class Keywords
        {
            /// <summary>
            /// Keyword bit that lets listeners enable only these display events.
            /// </summary>
            public const EventKeywords Display = (EventKeywords)0x0001;
        }

        public static class Task
        {
            public const EventTask Display = (EventTask)0x0001;
        }

        /// <summary>
        /// The self-describing ETW format carries each event's field metadata inside the event
        /// itself.
        /// </summary>
        public DisplayEventSource() : base(EventSourceSettings.EtwSelfDescribingEventFormat)
        {
            
        }

        /// <summary>
        /// Constructing the helper writes AdapterAdded straight away, so call this once per
        /// adapter.
        /// </summary>
        public DisplayAdapterEventSource NewDisplayAdapterEventSource(string displayName)
        {
            return new DisplayAdapterEventSource(displayName, this);
        }

        /// <summary>
        /// Constructing the helper writes DisplayAdded straight away, so call this once per
        /// display.
        /// </summary>
        public BeamDisplayEventSource NewBeamDisplayEventSource(string displayName)
        {
            return new BeamDisplayEventSource(displayName, this);
        }

        /// <summary>
        /// The eventId in the attribute and the id passed to WriteEventCore must be the same
        /// number. The same holds for every event below.
        /// </summary>
        [Event(eventId: 1, Message = "Added adapter",
            Keywords = Keywords.Display, Task = Task.Display, Level = EventLevel.Informational)]
        internal void AdapterAdded(string displayName)
        {
            // With no listener enabled, this returns before any pinning or writing.
            if (!IsEnabled())
            {
                return;
            }

            unsafe
            {
                // Pinning yields a pointer to the string's UTF-16 chars, which are followed by a
                // null char. displayName must not be null, because its Length is read for the
                // size.
                fixed (char* pDisplayName = displayName)
                {
                    var eventData = stackalloc EventData[1];
                    eventData[0].DataPointer = (IntPtr)pDisplayName;
                    // Size is in bytes and includes the terminator. For "Main" it is (4 + 1) * 2 =
                    // 10.
                    eventData[0].Size = (displayName.Length + 1) * 2;

                    // The pointer is valid only while the string is pinned, so the write has to
                    // stay inside the fixed block.
                    WriteEventCore(eventId: 1, eventDataCount: 1, eventData);
                }
            }
        }

        /// <summary>
        /// Counterpart of AdapterAdded, written by DisplayAdapterEventSource.Dispose.
        /// </summary>
        [Event(eventId: 2, Message = "Removed adapter",
            Keywords = Keywords.Display, Task = Task.Display, Level = EventLevel.Informational)]
        internal void AdapterRemoved(string displayName)
        {
            if (!IsEnabled())
            {
                return;
            }

            unsafe
            {
                fixed (char* pDisplayName = displayName)
                {
                    var eventData = stackalloc EventData[1];
                    eventData[0].DataPointer = (IntPtr)pDisplayName;
                    eventData[0].Size = (displayName.Length + 1) * 2;

                    WriteEventCore(eventId: 2, eventDataCount: 1, eventData);
                }
            }
        }

        /// <summary>
        /// The Start opcode and the shared Task let trace tools pair this with AdapterUpdateEnd
        /// (Stop) and show the interval between them.
        /// </summary>
        [Event(eventId: 3, Message = "Starting adapter update", Task = Task.Display, Keywords = Keywords.Display, Level = EventLevel.Informational, Opcode = EventOpcode.Start)]
        internal void AdapterUpdateBegin(string displayName)
        {
            if (!IsEnabled())
            {
                return;
            }

            unsafe
            {
                fixed (char* pDisplayName = displayName)
                {
                    var eventData = stackalloc EventData[1];
                    eventData[0].DataPointer = (IntPtr)pDisplayName;
                    eventData[0].Size = (displayName.Length + 1) * 2;

                    WriteEventCore(eventId: 3, eventDataCount: 1, eventData);
                }
            }
        }

        /// <summary>
        /// Stop event that closes the interval opened by AdapterUpdateBegin, written by
        /// DisplayAdapterEventSource.End.
        /// </summary>
        [Event(eventId: 4, Message = "Adapter update completed", Task = Task.Display,  Keywords = Keywords.Display, Level = EventLevel.Informational, Opcode = EventOpcode.Stop)]
        internal void AdapterUpdateEnd(string displayName)
        {
            if (!IsEnabled())
            {
                return;
            }

            unsafe
            {
                fixed (char* pDisplayName = displayName)
                {
                    var eventData = stackalloc EventData[1];
                    eventData[0].DataPointer = (IntPtr)pDisplayName;
                    eventData[0].Size = (displayName.Length + 1) * 2;

                    WriteEventCore(eventId: 4, eventDataCount: 1, eventData);
                }
            }
        }

        /// <summary>
        /// Written when a BeamDisplayEventSource is constructed.
        /// </summary>
        [Event(eventId: 5, Message = "Added display",
            Keywords = Keywords.Display, Task = Task.Display, Level = EventLevel.Informational)]
        internal void DisplayAdded(string displayName)
        {
            if (!IsEnabled())
            {
                return;
            }

            unsafe
            {
                fixed (char* pDisplayName = displayName)
                {
                    var eventData = stackalloc EventData[1];
                    eventData[0].DataPointer = (IntPtr)pDisplayName;
                    eventData[0].Size = (displayName.Length + 1) * 2;

                    WriteEventCore(eventId: 5, eventDataCount: 1, eventData);
                }
            }
        }

        /// <summary>
        /// Written by BeamDisplayEventSource.Dispose.
        /// </summary>
        [Event(eventId: 6, Message = "Removed display",
            Keywords = Keywords.Display, Task = Task.Display, Level = EventLevel.Informational)]
        internal void DisplayRemoved(string displayName)
        {
            if (!IsEnabled())
            {
                return;
            }

            unsafe
            {
                fixed (char* pDisplayName = displayName)
                {
                    var eventData = stackalloc EventData[1];
                    eventData[0].DataPointer = (IntPtr)pDisplayName;
                    eventData[0].Size = (displayName.Length + 1) * 2;

                    WriteEventCore(eventId: 6, eventDataCount: 1, eventData);
                }
            }
        }

        /// <summary>
        /// Ids 7 to 12 form three start/stop pairs that share one Task: the display update, palette
        /// creation and bitmap creation.
        /// </summary>
        [Event(eventId: 7, Message = "Starting display update", Task = Task.Display, Keywords = Keywords.Display, Level = EventLevel.Informational, Opcode = EventOpcode.Start)]
        internal void DisplayUpdateBegin(string displayName)
        {
            if (!IsEnabled())
            {
                return;
            }

            unsafe
            {
                fixed (char* pDisplayName = displayName)
                {
                    var eventData = stackalloc EventData[1];
                    eventData[0].DataPointer = (IntPtr)pDisplayName;
                    eventData[0].Size = (displayName.Length + 1) * 2;

                    WriteEventCore(eventId: 7, eventDataCount: 1, eventData);
                }
            }
        }

        [Event(eventId: 8, Message = "Display update completed", Task = Task.Display,  Keywords = Keywords.Display, Level = EventLevel.Informational, Opcode = EventOpcode.Stop)]
        internal void DisplayUpdateEnd(string displayName)
        {
            if (!IsEnabled())
            {
                return;
            }

            unsafe
            {
                fixed (char* pDisplayName = displayName)
                {
                    var eventData = stackalloc EventData[1];
                    eventData[0].DataPointer = (IntPtr)pDisplayName;
                    eventData[0].Size = (displayName.Length + 1) * 2;

                    WriteEventCore(eventId: 8, eventDataCount: 1, eventData);
                }
            }
        }

        /// <summary>
        /// Written by BeginCreatePalette and closed by id 10 from EndCreatePalette.
        /// </summary>
        [Event(eventId: 9, Message = "Starting display palette creation", Task = Task.Display, Keywords = Keywords.Display, Level = EventLevel.Informational, Opcode = EventOpcode.Start)]
        internal void DisplayCreatePaletteBegin(string displayName)
        {
            if (!IsEnabled())
            {
                return;
            }

            unsafe
            {
                fixed (char* pDisplayName = displayName)
                {
                    var eventData = stackalloc EventData[1];
                    eventData[0].DataPointer = (IntPtr)pDisplayName;
                    eventData[0].Size = (displayName.Length + 1) * 2;

                    WriteEventCore(eventId: 9, eventDataCount: 1, eventData);
                }
            }
        }

        [Event(eventId: 10, Message = "Display palette created", Task = Task.Display,  Keywords = Keywords.Display, Level = EventLevel.Informational, Opcode = EventOpcode.Stop)]
        internal void DisplayCreatePaletteEnd(string displayName)
        {
            if (!IsEnabled())
            {
                return;
            }

            unsafe
            {
                fixed (char* pDisplayName = displayName)
                {
                    var eventData = stackalloc EventData[1];
                    eventData[0].DataPointer = (IntPtr)pDisplayName;
                    eventData[0].Size = (displayName.Length + 1) * 2;

                    WriteEventCore(eventId: 10, eventDataCount: 1, eventData);
                }
            }
        }


        /// <summary>
        /// Written by BeginCreateBitmap and closed by id 12 from EndCreateBitmap.
        /// </summary>
        [Event(eventId: 11, Message = "Starting display bitmap creation", Task = Task.Display, Keywords = Keywords.Display, Level = EventLevel.Informational, Opcode = EventOpcode.Start)]
        internal void DisplayCreateBitmapBegin(string displayName)
        {
            if (!IsEnabled())
            {
                return;
            }

            unsafe
            {
                fixed (char* pDisplayName = displayName)
                {
                    var eventData = stackalloc EventData[1];
                    eventData[0].DataPointer = (IntPtr)pDisplayName;
                    eventData[0].Size = (displayName.Length + 1) * 2;

                    WriteEventCore(eventId: 11, eventDataCount: 1, eventData);
                }
            }
        }

        [Event(eventId: 12, Message = "Display bitmap created", Task = Task.Display,  Keywords = Keywords.Display, Level = EventLevel.Informational, Opcode = EventOpcode.Stop)]
        internal void DisplayCreateBitmapEnd(string displayName)
        {
            if (!IsEnabled())
            {
                return;
            }

            unsafe
            {
                fixed (char* pDisplayName = displayName)
                {
                    var eventData = stackalloc EventData[1];
                    eventData[0].DataPointer = (IntPtr)pDisplayName;
                    eventData[0].Size = (displayName.Length + 1) * 2;

                    WriteEventCore(eventId: 12, eventDataCount: 1, eventData);
                }
            }
        }
    }

    /// <summary>
    /// Per-adapter helper. It raises AdapterAdded when built, AdapterRemoved on Dispose, and times
    /// each Begin/End pair.
    /// </summary>
    public sealed class DisplayAdapterEventSource : IDisposable
    {
        /// <summary>
        /// Each End adds one sample in milliseconds. EventCounter reports these to listeners as
        /// aggregated statistics per interval.
        /// </summary>
        private readonly EventCounter _updateTimeCounter;
        private readonly Stopwatch _updateTimeStopWatch;
        private readonly string _displayName;
        private readonly DisplayEventSource _eventSource;

        internal DisplayAdapterEventSource(string displayName, DisplayEventSource eventSource)
        {
            _displayName = displayName;
            _eventSource = eventSource;

            // Counter name example: adapter "Main" gives "Main-update-time".
            _updateTimeCounter = new EventCounter(displayName + "-update-time", eventSource);
            _updateTimeStopWatch = new Stopwatch();

            eventSource.AdapterAdded(displayName);
        }

        public void Dispose()
        {
            // Each call writes another removed event, so call it once when the adapter goes away.
            _eventSource.AdapterRemoved(_displayName);
        }

        public void Begin()
        {
            // Restart zeroes the stopwatch and starts it, so each Begin measures only its own
            // interval.
            _updateTimeStopWatch.Restart();

            _eventSource.AdapterUpdateBegin(_displayName);
        }

        public void End()
        {
            // End must follow Begin. Stop on a stopwatch that is not running keeps its last
            // reading, and that reading would be recorded again.
            _updateTimeStopWatch.Stop();
            _updateTimeCounter.WriteMetric((float)_updateTimeStopWatch.Elapsed.TotalMilliseconds);

            _eventSource.AdapterUpdateEnd(_displayName);
        }
    }

    /// <summary>
    /// Per-display helper with three separate timers: the whole update, palette creation and bitmap
    /// creation. Each timer has its own counter and its own start/stop events.
    /// </summary>
    public sealed class BeamDisplayEventSource : IDisposable
    {
        private readonly EventCounter _updateTimeCounter;
        private readonly Stopwatch _updateTimeStopwatch;
        private readonly string _displayName;
        private readonly DisplayEventSource _eventSource;

        /// <summary>
        /// Palette and bitmap timing use their own stopwatches, so their Begin/End calls do not
        /// disturb the update timer running around them.
        /// </summary>
        private readonly EventCounter _createPaletteTimeCounter;
        private readonly Stopwatch _createPaletteTimeStopWatch;

        private readonly EventCounter _createBitmapTimeCounter;
        private readonly Stopwatch _createBitmapTimeStopWatch;

        internal BeamDisplayEventSource(string displayName, DisplayEventSource eventSource)
        {
            _displayName = displayName;
            _eventSource = eventSource;

            _updateTimeCounter = new EventCounter(displayName + "-update-time", eventSource);
            _updateTimeStopwatch = new Stopwatch();

            // Three counters per display, named by adding "-update-time", "-create-palette-time"
            // and "-create-bitmap-time" to the display name.
            _createPaletteTimeCounter = new EventCounter(displayName + "-create-palette-time", eventSource);
            _createPaletteTimeStopWatch = new Stopwatch();

            _createBitmapTimeCounter = new EventCounter(displayName + "-create-bitmap-time", eventSource);
            _createBitmapTimeStopWatch = new Stopwatch();

            // DisplayAdded is written only after all three counters exist.
            eventSource.DisplayAdded(displayName);
        }

        public void Dispose()
        {
            _eventSource.DisplayRemoved(_displayName);
        }

        public void Begin()
        {
            _updateTimeStopwatch.Restart();
            _eventSource.DisplayUpdateBegin(_displayName);
        }

        public void BeginCreatePalette()
        {
            _createPaletteTimeStopWatch.Restart();
            _eventSource.DisplayCreatePaletteBegin(_displayName);
        }

        public void EndCreatePalette()
        {
            // Must follow BeginCreatePalette, because a stopped stopwatch keeps its previous
            // reading.
            _createPaletteTimeStopWatch.Stop();
            _createPaletteTimeCounter.WriteMetric((float)_createPaletteTimeStopWatch.Elapsed.TotalMilliseconds);
            
            _eventSource.DisplayCreatePaletteEnd(_displayName);
        }

        public void BeginCreateBitmap()
        {
            _createBitmapTimeStopWatch.Restart();
            _eventSource.DisplayCreateBitmapBegin(_displayName);
        }

        public void EndCreateBitmap()
        {
            _createBitmapTimeStopWatch.Stop();
            // Records bitmap creation time alone. It does not include the enclosing update.
            _createBitmapTimeCounter.WriteMetric((float)_createBitmapTimeStopWatch.Elapsed.TotalMilliseconds);

            _eventSource.DisplayCreateBitmapEnd(_displayName);
        }

        public void End()
        {
            _updateTimeStopwatch.Stop();
            _updateTimeCounter.WriteMetric((float) _updateTimeStopwatch.Elapsed.TotalMilliseconds);
            _eventSource.DisplayUpdateEnd(_displayName);
        }
    }
}

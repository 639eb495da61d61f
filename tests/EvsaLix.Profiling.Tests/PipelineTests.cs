/*
 * Tests for the profiling pipeline's parts: handler chains, the parallel fan-out flow, a
 * flow-controlled source, the buffering handler, the processor engine and its settings, the frame
 * and results combiner, and the rate counter. Each test builds its parts by hand, pushes a few
 * one-value frames through them, and asserts the values, order and events that come out. Rates are
 * checked after the test calls Fire on the shared manual timer, so the counted rates come from the
 * test's own calls. xUnit builds a new instance for each test, so every test gets a fresh logger
 * and timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvsaLix.Buffers;
using EvsaLix.Configuration;
using EvsaLix.Extensions.ValueTypes;
using Xunit;

namespace EvsaLix.Profiling.Tests
{
    public class PipelineTests
    {
        private readonly ListLogger _logger = new ListLogger();
        private readonly ManualTimer _timer = new ManualTimer();

        [Fact]
        public async Task Chains_run_handlers_in_list_order()
        {
            var order = new List<string>();
            // The two chaining handlers take the logger in different argument positions.
            var raw = new ChainingRawDataHandler(new IRawDataHandler[] { new Recorder(during: Note(order, "r1")), new Recorder(during: Note(order, "r2")) }, _logger);
            var processed = new ChainingProcessedDataHandler(_logger, new IProcessedDataHandler[] { new Recorder(during: Note(order, "p1")), new Recorder(during: Note(order, "p2")) });

            await raw.HandleData(Data.Raw(1), d => { order.Add("next"); return default; }).Within();
            await processed.HandleData(Data.Processed(1), ProcessedDataHandler.Empty).Within();

            // The raw chain runs r1 and r2 and only then the continuation given to HandleData
            // ("next"). The processed chain runs afterwards because its call is awaited after the
            // raw one.
            Assert.Equal(new[] { "r1", "r2", "next", "p1", "p2" }, order);
        }

        [Fact]
        public async Task Fan_out_runs_a_sequence_group_concurrently_and_groups_in_order()
        {
            var bStarted = new TaskCompletionSource<bool>();
            var order = new List<string>();
            // Only b completes bStarted, so a can finish only if b runs while a waits. The
            // expected order b, a therefore shows that sequence-1 handlers run concurrently.
            var a = new Recorder(1, async () => { await bStarted.Task.Within(); order.Add("a"); });
            var b = new Recorder(1, () => { order.Add("b"); bStarted.TrySetResult(true); return Task.CompletedTask; });
            // c is subscribed first but is in sequence 2, so it must still come after the whole
            // sequence-1 group.
            var c = new Recorder(2, Note(order, "c"));
            var flow = new ParallelRawDataSourceFlow();
            await flow.Subscribe(c);
            await flow.Subscribe(a);
            await flow.Subscribe(b);

            await flow.HandleData(Data.Raw(5), RawDataHandler.Empty).Within();

            Assert.Equal(new[] { "b", "a", "c" }, order);
        }

        [Fact]
        public async Task Flow_control_starts_stops_captures_frames_and_counts_the_rate()
        {
            var source = new TestSource(_logger, _timer);
            var received = new Recorder();
            var statuses = new List<DataFlowStatus>();
            // The lock is there because status events are raised from within the source's own
            // calls, and statuses is shared with the assertion.
            source.FlowStatusChanged += (s, e) => { lock (statuses) statuses.Add(e.Status); };
            await source.Subscribe(received);

            await source.Start().Within();
            await source.Push(Data.Raw(1));
            await source.Stop().Within();
            var capture = source.CaptureFrames(new FrameCount(2));
            // Enables reaches 2 once the capture has enabled the source again (Start was the first
            // time), so the pushes below land while the capture is running.
            await Bounded.Until(() => source.Enables == 2);
            for (byte i = 2; i <= 4; i++) await source.Push(Data.Raw(i));
            await capture.Within();
            _timer.Fire();

            // Frame 1 arrives while the source is started. The two-frame capture delivers 2 and 3,
            // and frame 4 is pushed after the count is met and never arrives.
            Assert.Equal(new[] { 1, 2, 3 }, received.Values);
            // Start and Stop give Starting Started Stopped, and the capture goes through the same
            // three states again.
            Assert.Equal("Starting Started Stopped Starting Started Stopped", string.Join(" ", statuses));
            // The one-second rate counts all four pushed frames, frame 4 included, even though
            // only three reached the subscriber.
            Assert.Equal(4, (await source.GetCaptureRate()).OneSecond);
        }

        [Fact]
        public async Task Buffer_hands_on_every_frame_in_order_when_extended()
        {
            var buffer = new BufferingRawDataHandler();
            BufferingStrategy? announced = null;
            buffer.StrategyChanged += (s, e) => announced = e.Strategy;
            // Each frame takes at least a millisecond to handle, so frames pile up in the buffer;
            // with ExtendBuffer all five must still arrive, in order.
            var received = new Recorder(during: () => Task.Delay(1));

            await buffer.ChangeStrategy(BufferingStrategy.ExtendBuffer);
            for (byte i = 1; i <= 5; i++)
            {
                using (var raw = Data.Raw(i)) await buffer.HandleData(raw, d => received.HandleData(d, RawDataHandler.Empty));
            }

            // Delivery can finish after HandleData returns, so the test polls until all five
            // values have arrived before it asserts.
            await Bounded.Until(() => { lock (received.Values) return received.Values.Count == 5; });
            Assert.Equal(BufferingStrategy.ExtendBuffer, announced);
            Assert.Equal(BufferingStrategy.ExtendBuffer, await buffer.GetStrategy());
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, received.Values);
            await buffer.DisposeAsync().Within();
        }

        [Fact]
        public async Task Engine_processes_buffers_serves_subscribers_in_sequence_and_replays_the_last_frame()
        {
            var engine = new ProcessorEngine(new CopyProcessor(), new FrameBuffer(), _timer, _logger);
            var order = new List<string>();
            // The sequence-5 subscriber is added before the sequence-1 one, yet the order asserts
            // sequence 1 is served first.
            var first = new Recorder(5, Note(order, "sequence 5"));
            await engine.Subscribe(first);
            await engine.Subscribe(new Recorder(1, Note(order, "sequence 1")));
            var nextCalled = false;

            await engine.HandleData(Data.Raw(7), d => { nextCalled = true; return default; }).Within();
            var late = new Recorder();
            // Subscribing after frame 7 was handled still hands late the value 7, so a new
            // subscriber gets the last processed frame replayed.
            await engine.Subscribe(late).Within();
            _timer.Fire();

            Assert.Equal(new[] { 7 }, first.Values);
            Assert.Equal(new[] { 7 }, late.Values);
            Assert.Equal(new[] { "sequence 1", "sequence 5" }, order);
            Assert.True(nextCalled);
            Assert.Equal(1, (await engine.GetBufferCount()).Value);
            // One frame processed before Fire gives a one-second processing rate of 1.
            Assert.Equal(1, (await engine.GetProcessingRate()).OneSecond);
        }

        [Fact]
        public async Task Engine_steps_through_buffered_frames_with_events()
        {
            var engine = new ProcessorEngine(new CopyProcessor(), new FrameBuffer(), _timer, _logger);
            var received = new Recorder();
            await engine.Subscribe(received);
            var frameEvents = new List<int>();
            var cleared = false;
            engine.CurrentFrameChanged += (s, e) => frameEvents.Add(e.FrameNumber.Value);
            engine.BufferClearChanged += (s, e) => cleared = true;
            for (byte i = 1; i <= 3; i++) await engine.HandleData(Data.Raw(i), RawDataHandler.Empty).Within();

            // Three frames are buffered, and shrinking the capacity to 2 keeps two of them; the
            // current frame stays the latest, 3. This step raises no CurrentFrameChanged event.
            await engine.SetCapacity(new FrameCount(2)).Within();
            Assert.Equal(2, (await engine.GetCapacity()).Value);
            Assert.Equal(2, (await engine.GetBufferCount()).Value);
            Assert.Equal(3, engine.GetCurrentFrame().Value());

            // After the shrink the buffer holds frames 2 and 3, and frame number 1 selects the one
            // with value 2, which is sent to the subscriber again.
            await engine.GoToFrame(new FrameNumber(1)).Within();
            Assert.Equal(1, (await engine.GetCurrentFrameNumber()).Value);
            Assert.Equal(2, engine.GetCurrentFrame().Value());
            Assert.Equal(new[] { 1, 2, 3, 2 }, received.Values);

            await engine.Clear().Within();
            Assert.Equal(0, (await engine.GetBufferCount()).Value);
            Assert.Null(engine.GetCurrentFrame());
            Assert.True(cleared);
            // Handling raises events for frames 1, 2 and 3, GoToFrame raises 1, and Clear raises 0
            // while the current frame becomes null.
            Assert.Equal(new[] { 1, 2, 3, 1, 0 }, frameEvents);
        }

        [Fact]
        public async Task Engine_settings_save_and_load_the_buffer_capacity()
        {
            var store = new MemoryStore();
            var saved = new FrameBuffer();
            await saved.SetCapacity(new FrameCount(7));
            await new ProcessorEngineSettingsWalker(new[] { new FrameBufferPersister(saved) }, new IPersistent[0]).PersistSettings(store, new SettingsSaveOptions()).Within();

            // The loading buffer is a separate instance, so a capacity of 7 can only have come
            // through the store.
            var loaded = new FrameBuffer();
            await new ProcessorEngineSettingsWalker(new[] { new FrameBufferPersister(loaded) }, new IPersistent[0]).LoadSettings(store, new SettingsLoadOptions()).Within();

            Assert.Equal(7, (await loaded.GetCapacity()).Value);
        }

        [Fact]
        public async Task Combiner_pairs_a_frame_with_the_results_of_its_timestamp()
        {
            var processedFlow = new ParallelProcessedDataSourceFlow();
            var resultsFlow = new TestResultsFlow();
            var combiner = new ProfilingDataSetCombiner(processedFlow, resultsFlow);
            var sets = new SetRecorder();
            await combiner.Subscribe(sets).Within();
            var time = new DateTime(2026, 1, 1, 12, 0, 0);
            var matching = new TestResults(time);

            // Frame 9 arrives before any results. Results one second earlier do not match it, the
            // results at its time do, and results without a time do not. Frame 10, with the same
            // time, adds no second set.
            await processedFlow.HandleData(Data.Processed(9, time), ProcessedDataHandler.Empty).Within();
            await resultsFlow.Handler.HandleValues(new TestResults(time.AddSeconds(-1))).Within();
            await resultsFlow.Handler.HandleValues(matching).Within();
            await resultsFlow.Handler.HandleValues(new TestResults(null)).Within();
            await processedFlow.HandleData(Data.Processed(10, time), ProcessedDataHandler.Empty).Within();

            Assert.Equal(new[] { (9, (Results.IResultValueCollection)matching) }, sets.Sets);
        }

        /// <summary>
        /// Disposing while a set is being handled and another frame waits: the waiting frame,
        /// kept as the last one, is released too.
        /// </summary>
        [Fact]
        public async Task Combiner_disposed_while_combining_releases_the_frame_that_arrives_meanwhile()
        {
            var pool = new CountingPool<int>();
            var resultsFlow = new TestResultsFlow();
            var combiner = new ProfilingDataSetCombiner(new ParallelProcessedDataSourceFlow(), resultsFlow);
            var handling = new TaskCompletionSource<bool>();
            var release = new TaskCompletionSource<bool>();
            await combiner.Subscribe(new BlockingSetHandler(handling, release.Task)).Within();
            var time = new DateTime(2026, 1, 1, 12, 0, 0);
            await resultsFlow.Handler.HandleValues(new TestResults(time)).Within();
            // Both frames rent one element from the counting pool. Only first gets a timestamp
            // matching the results, so only it forms a set.
            IProcessedData first = new ProcessedData(PooledMemory<int>.Rent(1, pool)), second = new ProcessedData(PooledMemory<int>.Rent(1, pool));
            first.Metadata.SetMetadata(ReservedMetadataKeys.Time, time);

            // AsTask lets the ValueTask be awaited later, once, after other calls have started.
            var combining = combiner.HandleData(first, ProcessedDataHandler.Empty).AsTask();
            await handling.Task.Within();
            var arriving = combiner.HandleData(second, ProcessedDataHandler.Empty).AsTask();
            // The disposal starts while first is still held in the blocking handler and second is
            // waiting behind it.
            var disposing = combiner.DisposeAsync().AsTask();
            release.SetResult(true);
            await combining.Within();
            first.Dispose();
            await arriving.Within();
            second.Dispose();
            await disposing.Within();

            // Both rented buffers are back in the pool: second was not left behind when the
            // combiner was disposed mid-set.
            Assert.Equal(2, pool.Returned);
        }

        private sealed class BlockingSetHandler : IProfilingDataSetHandler
        {
            private readonly TaskCompletionSource<bool> _handling;
            private readonly Task _release;

            public BlockingSetHandler(TaskCompletionSource<bool> handling, Task release)
            {
                _handling = handling;
                _release = release;
            }

            /// <summary>
            /// Signals that a set has reached the handler, then holds the combiner inside that set
            /// until the test completes release.
            /// </summary>
            public async ValueTask HandleData(ProfilingDataSet dataSet)
            {
                _handling.TrySetResult(true);
                await _release;
            }
        }

        [Fact]
        public void Rates_average_over_one_three_and_five_seconds()
        {
            var counter = new RateCounter(_timer);
            var rates = new List<Rate>();
            counter.RateChanged += (s, e) => rates.Add(e.Rate);

            foreach (var perSecond in new[] { 2, 2, 2, 2, 2, 4, 4, 4, 4, 4 })
            {
                for (var i = 0; i < perSecond; i++) counter.Increment();
                _timer.Fire();
            }

            // Each Fire closes one second: five seconds of 2 counts, then five of 4.
            Assert.Equal(new[] { 2.0, 2, 2, 2, 2, 4, 4, 4, 4, 4 }, rates.Select(r => r.OneSecond));
            // The third rate averages seconds 1 to 3 (2, 2, 2) and the eighth averages seconds 6
            // to 8 (4, 4, 4). Windows that span the change are not asserted.
            Assert.Equal(2, rates[2].ThreeSeconds);
            Assert.Equal(4, rates[7].ThreeSeconds);
            // The fifth and tenth rates cover seconds 1 to 5 (all 2) and seconds 6 to 10 (all 4).
            Assert.Equal(2, rates[4].FiveSeconds);
            Assert.Equal(4, rates[9].FiveSeconds);
        }

        /// <summary>
        /// Builds a handler callback that adds its name to the list under a lock, since fan-out
        /// handlers may run at the same time.
        /// </summary>
        private static Func<Task> Note(List<string> order, string name) => () => { lock (order) order.Add(name); return Task.CompletedTask; };
    }
}

/*
 * Runs a small acquisition pipeline end to end. A synthetic source pushes twelve frames to a
 * chaining handler that holds the buffering handler and the processor engine. The engine turns
 * each frame's bytes into ints and passes them to a printing subscriber, and Main then reports the
 * buffered count and rates. Subscriptions and the buffer strategy are set before the source
 * starts, and the source is disposed before the handlers it feeds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvsaLix;
using EvsaLix.Buffers;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;
using EvsaLix.Profiling;

namespace ProfilingPipelineExample
{
    /// <summary>
    /// The caller's part of the acquisition pipeline: a source of synthetic raw frames and a
    /// processor, joined through the library (buffer, processor engine) to a subscriber that
    /// prints what arrives.
    /// </summary>
    public static class Program
    {
        private const int Frames = 12;

        public static async Task Main()
        {
            var logger = new ConsoleLogger();
            var timers = new TimerFactory();
            var engine = new ProcessorEngine(new ByteToIntProcessor(), new FrameBuffer(), timers, logger);
            var buffer = new BufferingRawDataHandler();
            await buffer.ChangeStrategy(BufferingStrategy.ExtendBuffer);
            var source = new SyntheticFrameSource(logger, timers);

            await source.Subscribe(new ChainingRawDataHandler(new IRawDataHandler[] { buffer, engine }, logger));
            await engine.Subscribe(new PrintingHandler());

            await source.Start();
            for (var i = 0; i < Frames; i++)
            {
                await source.Push(i);
                await Task.Delay(100);
            }

            await source.Stop();
            // Polls at most 100 times at 20 ms each, about 2 s in all, and stops early once the
            // engine reports all 12 frames, so the printed count can be lower if processing lags.
            for (var wait = 0; wait < 100 && (await engine.GetBufferCount()).Value < Frames; wait++) await Task.Delay(20);
            Console.WriteLine($"Buffered frames: {(await engine.GetBufferCount()).Value}");
            Console.WriteLine($"Capture rate: {await source.GetCaptureRate()}");
            Console.WriteLine($"Processing rate: {await engine.GetProcessingRate()}");

            await source.DisposeAsync();
            await buffer.DisposeAsync();
            await engine.DisposeAsync();
        }

        private sealed class SyntheticFrameSource : RawDataFlowSource
        {
            public SyntheticFrameSource(IAppLogger appLogger, ITimerFactory timerFactory) : base(appLogger, timerFactory)
            {
            }

            /// <summary>
            /// Pushes one 8 x 8 frame whose values rise with the frame index.
            /// </summary>
            public async Task Push(int index)
            {
                var memory = PooledMemory<byte>.Rent(64);
                // Every byte equals the frame index, so frame 5 yields 64 values of 5. Indices
                // stay below 12, so the byte cast never wraps.
                memory.Memory.Span.Fill((byte)index);
                // The using disposes the raw frame only after PushDataAsync has completed.
                using (var rawData = new PooledRawData(memory))
                {
                    rawData.Metadata.SetMetadata(ReservedMetadataKeys.Time, DateTime.Now);
                    await PushDataAsync(rawData);
                }
            }
        }

        private sealed class ByteToIntProcessor : IRawDataProcessor
        {
            public ValueTask<IProcessedData> Process(IRawData rawData)
            {
                var source = rawData.Buffers[0].Memory.Span;
                // Rented at the source length, so a 64-byte frame gives 64 ints, each holding its
                // byte value unchanged.
                var memory = PooledMemory<int>.Rent(source.Length);
                for (var i = 0; i < source.Length; i++) memory.Memory.Span[i] = source[i];
                var processed = new ProcessedData(memory);
                // Carries the capture time over from the raw frame so PrintingHandler can print
                // when the frame was taken.
                processed.Metadata.SetMetadata(ReservedMetadataKeys.Time, rawData.Metadata.GetMetadata<DateTime>(ReservedMetadataKeys.Time));
                return new ValueTask<IProcessedData>(processed);
            }
        }

        private sealed class PrintingHandler : IProcessedDataHandler
        {
            public ValueTask HandleData(IProcessedData processedData, ProcessedDataHandlerDelegate next)
            {
                var values = processedData.Buffers[0].Memory.ToArray();
                // The sum is 64 times the frame index, e.g. 320 for frame 5, so a wrong total
                // shows a frame that changed on the way.
                Console.WriteLine($"{processedData.Metadata.GetMetadata<DateTime>(ReservedMetadataKeys.Time):HH:mm:ss.fff} frame of {values.Length} values, sum {values.Sum()}");
                // Passing the data to next keeps any later handlers in the chain running.
                return next(processedData);
            }
        }

        private sealed class ConsoleLogger : IAppLogger
        {
            public void Error(Exception exception, string message) => Console.Error.WriteLine($"{message}: {exception}");

            public void Error(string message) => Console.Error.WriteLine(message);

            /// <summary>
            /// The template overloads drop the property values and print the template text as it
            /// stands.
            /// </summary>
            public void Error(Exception exception, string messageTemplate, params object[] propertyValues) => Error(exception, messageTemplate);

            public void Error(string messageTemplate, params object[] propertyValues) => Error(messageTemplate);

            public void Warning(string message) => Console.Error.WriteLine(message);

            public void Information(string message) => Console.WriteLine(message);

            /// <summary>
            /// Debug and Verbose output is discarded.
            /// </summary>
            public void Debug(string message) { }

            public void Verbose(string message) { }
        }
    }
}

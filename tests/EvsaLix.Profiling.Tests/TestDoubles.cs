/*
 * Test doubles for the pipeline tests: timeouts for awaits, one-byte frames from pooled memory, a
 * logger that keeps only errors, a timer fired by hand, an array pool that counts returns, and
 * recorders for handlers, settings, result flows and profiling sets. Frames carry a single number
 * that `Value` reads back, which is how tests follow each frame through the pipeline.
 * `CountingPool` and `Recorder` are the doubles most tests assert on.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EvsaLix.Buffers;
using EvsaLix.Configuration;
using EvsaLix.Diagnostics;
using EvsaLix.Extensions;
using EvsaLix.Results;

namespace EvsaLix.Profiling.Tests
{
    internal static class Bounded
    {
        public static async Task Within(this Task task, int milliseconds = 5000)
        {
            // `WhenAny` only reports which task finished first; the second await rethrows the
            // task's own exception if it faulted.
            if (await Task.WhenAny(task, Task.Delay(milliseconds)) != task) throw new TimeoutException();
            await task;
        }

        public static Task Within(this ValueTask task, int milliseconds = 5000) => task.AsTask().Within(milliseconds);

        public static async Task Until(Func<bool> condition, int milliseconds = 5000)
        {
            // `waited` counts 5 ms steps rather than measuring elapsed time, so the real wait can
            // run longer than `milliseconds` when delays overshoot.
            for (var waited = 0; !condition(); waited += 5)
            {
                if (waited > milliseconds) throw new TimeoutException();
                await Task.Delay(5);
            }
        }
    }

    internal static class Data
    {
        public static IRawData Raw(byte value, ArrayPool<byte> pool = null)
        {
            // Rents a one-element buffer, from `pool` when one is given, so each frame carries
            // exactly one byte.
            var memory = PooledMemory<byte>.Rent(1, pool);
            memory.Memory.Span[0] = value;
            return new PooledRawData(memory);
        }

        public static IProcessedData Processed(int value, DateTime? time = null)
        {
            var data = new ProcessedData(new ArrayPooledMemory<int>(new[] { value }));
            if (time != null) data.Metadata.SetMetadata(ReservedMetadataKeys.Time, time.Value);
            return data;
        }

        /// <summary>
        /// Reads the single number a test frame carries: element 0 of the first buffer.
        /// </summary>
        public static int Value(this IProcessedData data) => data.Buffers[0].Memory.Span[0];

        public static int Value(this IRawData data) => data.Buffers[0].Memory.Span[0];
    }

    internal sealed class ListLogger : IAppLogger
    {
        public readonly List<string> Errors = new List<string>();

        public void Error(Exception exception, string message) { lock (Errors) Errors.Add(message); }

        public void Error(string message) { lock (Errors) Errors.Add(message); }

        /// <summary>
        /// The templated overloads record the template text itself, unformatted, so tests can
        /// search it for words such as "disabled".
        /// </summary>
        public void Error(Exception exception, string messageTemplate, params object[] propertyValues) => Error(exception, messageTemplate);

        public void Error(string messageTemplate, params object[] propertyValues) => Error(messageTemplate);

        public void Warning(string message) { }

        public void Information(string message) { }

        public void Debug(string message) { }

        public void Verbose(string message) { }
    }

    internal sealed class ManualTimer : ITimerFactory, ITimer
    {
        public event EventHandler<TimerEventArgs> Tick;

        /// <summary>
        /// Every timer the factory creates is this same object, so one `Fire` call ticks all of
        /// them.
        /// </summary>
        public ITimer CreateTimer() => this;

        /// <summary>
        /// The schedule is ignored; ticks happen only through `Fire`.
        /// </summary>
        public void TickAtInterval(TimeSpan dueTime, TimeSpan period) { }

        public void Fire() => Tick?.Invoke(this, new TimerEventArgs());

        public void Dispose() { }
    }

    internal sealed class CountingPool<T> : ArrayPool<T>
    {
        public int Returned;

        /// <summary>
        /// Each rent is a new array, and returns are only counted, never reused, so `Returned`
        /// counts exactly how many buffers were given back.
        /// </summary>
        public override T[] Rent(int minimumLength) => new T[minimumLength];

        /// <summary>
        /// Uses `Interlocked` because returns can happen on other threads as the pipeline disposes
        /// frames.
        /// </summary>
        public override void Return(T[] array, bool clearArray = false) => Interlocked.Increment(ref Returned);
    }

    /// <summary>
    /// The device side of a source: pushes what the test gives it.
    /// </summary>
    internal sealed class TestSource : RawDataFlowSource
    {
        public TestSource(IAppLogger logger, ITimerFactory timers) : base(logger, timers) { }

        public int Enables;

        public ValueTask Push(IRawData data) => PushDataAsync(data);

        protected override async Task EnableFlow()
        {
            await base.EnableFlow();
            // Counted only after the base class has enabled the flow, so `Enables` reflects
            // completed enables.
            Interlocked.Increment(ref Enables);
        }
    }

    internal sealed class CopyProcessor : IRawDataProcessor
    {
        public ValueTask<IProcessedData> Process(IRawData rawData) => new ValueTask<IProcessedData>(Data.Processed(rawData.Value()));
    }

    internal sealed class Recorder : IProcessedDataHandler, IRawDataHandler, ISequenceable
    {
        private readonly Func<Task> _during;

        /// <summary>
        /// The default sequence is `int.MaxValue`, which presumably places a recorder last among
        /// sequenced handlers unless a test gives a smaller value.
        /// </summary>
        public Recorder(int sequence = int.MaxValue, Func<Task> during = null)
        {
            Sequence = new Sequence(sequence);
            _during = during;
        }

        public readonly List<int> Values = new List<int>();

        public Sequence Sequence { get; }

        public async ValueTask HandleData(IProcessedData processedData, ProcessedDataHandlerDelegate next)
        {
            // The value is recorded before `_during` runs, so a recorder whose `_during` throws or
            // blocks has still logged the frame. If `_during` throws, `next` is never called.
            lock (Values) Values.Add(processedData.Value());
            if (_during != null) await _during();
            await next(processedData);
        }

        public async ValueTask HandleData(IRawData rawData, RawDataHandlerDelegate next)
        {
            lock (Values) Values.Add(rawData.Value());
            if (_during != null) await _during();
            await next(rawData);
        }
    }

    internal sealed class MemoryStore : ISettingsReader, ISettingsWriter
    {
        public readonly Dictionary<SettingPath, IPersistentStateDictionary> States = new Dictionary<SettingPath, IPersistentStateDictionary>();

        /// <summary>
        /// A path with nothing stored reads as a new empty dictionary, not as null.
        /// </summary>
        public Task<IPersistentStateDictionary> ReadState(SettingPath path) =>
            Task.FromResult(States.TryGetValue(path, out var state) ? state : new PersistentStateDictionary());

        public Task PersistSettings(SettingPath path, IPersistentStateDictionary state)
        {
            States[path] = state;
            return Task.CompletedTask;
        }
    }

    internal sealed class TestResultsFlow : IResultsFlow
    {
        public IResultValuesHandler Handler;

        /// <summary>
        /// Keeps only the most recent handler, which the test then calls directly to push results.
        /// </summary>
        public Task<IAsyncDisposable> Subscribe(IResultValuesHandler handler)
        {
            Handler = handler;
            return Task.FromResult<IAsyncDisposable>(new CompositeAsyncDisposable());
        }
    }

    internal sealed class TestResults : IResultValueCollection
    {
        private readonly Dictionary<ResultValueIdentifier, object> _values = new Dictionary<ResultValueIdentifier, object>();

        public TestResults(DateTime? time)
        {
            // Only the full-frame timestamp is stored, and only when a time is given.
            if (time != null) _values[ResultNames.Timestamp.ForAperture(Results.Apertures.ApertureName.Full)] = new DateTimeResultValue(time.Value);
        }

        public IReadOnlyCollection<StatisticValueIdentifier> Statistics { get; } = new StatisticValueIdentifier[0];

        public bool TryGetValue<T>(ResultValueIdentifier identifier, out T value)
        {
            // A stored value of another type counts as not found, and `value` is set to its
            // default.
            var found = _values.TryGetValue(identifier, out var stored) && stored is T;
            value = found ? (T)stored : default;
            return found;
        }
    }

    internal sealed class SetRecorder : IProfilingDataSetHandler
    {
        public readonly List<(int value, IResultValueCollection results)> Sets = new List<(int, IResultValueCollection)>();

        public ValueTask HandleData(ProfilingDataSet dataSet)
        {
            lock (Sets) Sets.Add((dataSet.ProcessedData.Value(), dataSet.Results));
            return default;
        }
    }
}

/*
 * Helpers shared by the display tests: a fixed Gaussian frame, translators with fixed scales, a
 * flow that keeps whatever handler subscribes so a test can push data by hand, and results holding
 * only a time. Frame builds new pixels from Pixels on each call, so expected values are computed
 * by calling Pixels again.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvsaLix.Extensions;
using EvsaLix.Profiling;
using EvsaLix.Results;
using EvsaLix.Results.Translation;

namespace EvsaLix.UI.Tests.Display
{
    /// <summary>
    /// A 64 x 48 frame holding a Gaussian beam of peak 4000 counts centred on pixel (40, 20).
    /// </summary>
    internal static class Beam
    {
        public const int Width = 64;
        public const int Height = 48;

        public static int[] Pixels()
        {
            var pixels = new int[Width * Height];
            // Each value is 4000 · exp(−r² / 72) rounded, with r² the squared distance to (40,
            // 20). Since 72 = 2 · 6², the spread is 6 pixels, so at r = 6, for example (40, 26),
            // the count is round(4000 · e^−0.5) = 2426.
            for (var y = 0; y < Height; y++)
                for (var x = 0; x < Width; x++)
                    pixels[y * Width + x] = (int)Math.Round(4000 * Math.Exp(-((x - 40) * (x - 40) + (y - 20) * (y - 20)) / 72.0));
            return pixels;
        }

        public static IProcessedData Frame(DateTime? time = null)
        {
            var data = new ProcessedData(new ArrayPooledMemory<int>(Pixels()));
            // Time metadata is set only when a time is given.
            if (time != null) data.Metadata.SetMetadata(ReservedMetadataKeys.Time, time.Value);
            return data;
        }
    }

    /// <summary>
    /// Intensity in mW (1 µW a count), lengths in mm (5 µm pixels).
    /// </summary>
    internal sealed class Translations : ITranslationProvider
    {
        /// <summary>
        /// Each instance gets its own settings object; tests change its units to drive unit-change
        /// events.
        /// </summary>
        public TranslationSettings Settings { get; } = new TranslationSettings();

        /// <summary>
        /// Power values scale by 0.001 into mW; every other result type gets 0.005 and mm, so a
        /// pixel coordinate of 40 reads 0.2 mm.
        /// </summary>
        public IResultValueTranslator GetTranslator(ResultType resultType) => resultType == ResultType.PE ? new Scale(0.001, "mW") : new Scale(0.005, "mm");

        private sealed class Scale : IPETranslator, ILengthTranslator, IXCoordTranslator, IYCoordTranslator, IDistanceTranslator
        {
            private readonly double _factor;

            public Scale(double factor, string units) { _factor = factor; Units = units; }

            public string Units { get; }

            public string DefaultFormat => "0.00";

            public double Translate(double value) => value * _factor;

            public double TranslateToBase(double value) => value / _factor;

            public double TranslateToBase(double value, double originCenter, LengthUnits units, double pixelPitch, double opticalScale) => throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The processed-data and results flows: keeps what subscribes so the test can push to it.
    /// </summary>
    internal sealed class Flows : IProcessedDataFlow, IResultsFlow
    {
        public IProcessedDataHandler Frames;
        public IResultValuesHandler Results;

        /// <summary>
        /// Keeps the latest handler so a test can call it directly; the returned disposable holds
        /// nothing, so disposing it leaves Frames set.
        /// </summary>
        public Task<IAsyncDisposable> Subscribe(IProcessedDataHandler handler) { Frames = handler; return Task.FromResult<IAsyncDisposable>(new CompositeAsyncDisposable()); }

        public Task<IAsyncDisposable> Subscribe(IResultValuesHandler handler) { Results = handler; return Task.FromResult<IAsyncDisposable>(new CompositeAsyncDisposable()); }

        public ValueTask DisposeAsync() => default;
    }

    /// <summary>
    /// Results that hold only a time stamp.
    /// </summary>
    internal sealed class Stamp : IResultValueCollection
    {
        private readonly DateTime _time;

        public Stamp(DateTime time) { _time = time; }

        public IReadOnlyCollection<StatisticValueIdentifier> Statistics { get; } = new StatisticValueIdentifier[0];

        /// <summary>
        /// Answers any identifier with the one time value when T accepts a DateTimeResultValue, and
        /// returns false with default otherwise.
        /// </summary>
        public bool TryGetValue<T>(ResultValueIdentifier identifier, out T value)
        {
            object stamp = new DateTimeResultValue(_time);
            value = stamp is T t ? t : default;
            return stamp is T;
        }
    }
}

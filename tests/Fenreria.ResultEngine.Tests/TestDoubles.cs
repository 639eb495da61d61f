/*
 * Builds synthetic camera frames and a ready-made result engine for the result-engine tests.
 * TestFrame rounds a counts function at each pixel, shifts each count left by Shift bits and
 * stores it row by row, keeping a running Total of the shifted values. Its frame metadata lives in
 * a dictionary keyed by the key's Name. Engine wraps a ResultEngineCLT and reaches its processor,
 * settings, services and results by string keys through GetInterfaceX. Receive returns the engine,
 * so a frame can be fed and a result read in one expression.
 */
using System;
using System.Collections.Generic;
using EvsaLix.Application;
using EvsaLix.Configuration;
using Fenreria.Interfaces;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Result.Factory;
using Fenreria.Shared;

namespace Fenreria.ResultEngine.Tests
{
    /// <summary>
    /// A frame made by the test: counts shifted left by 16, as a camera frame holds them.
    /// </summary>
    internal class TestFrame : IFrame, IFrameMetadata
    {
        public const int Shift = 16;

        private readonly Dictionary<string, object> _metadata = new Dictionary<string, object>();

        public TestFrame(int width, int height, Func<int, int, double> counts)
        {
            Width = width;
            Height = height;
            Data = new int[width * height];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    // The pixel index is y * width + x, so rows are contiguous. A count of 1000 is
                    // stored as 1000 << 16 = 65,536,000. Counts above 32767 no longer fit in an
                    // int once shifted.
                    Data[y * width + x] = (int)Math.Round(counts(x, y)) << Shift;
                    // Total sums the shifted values, so it is in the same units as Data. It is a
                    // long because the sum over 128 × 128 pixels can exceed an int.
                    Total += Data[y * width + x];
                }
            }
        }

        /// <summary>
        /// A Gaussian of peak 1000 counts with the given sigmas along its own axes, turned by the
        /// angle (radians, counter-clockwise on screen).
        /// </summary>
        public static TestFrame Gaussian(double sigmaX, double sigmaY, double angle = 0, double centerX = 60.3, double centerY = 64.6)
        {
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            return new TestFrame(128, 128, (x, y) =>
            {
                // Rotates the offset from the centre into the Gaussian's own axes: u = dx·cos −
                // dy·sin, v = dx·sin + dy·cos. At angle 0, u is dx and v is dy. The default centre
                // lies between pixels, so no pixel reaches the full 1000 counts.
                double dx = x - centerX, dy = y - centerY, u = dx * cos - dy * sin, v = dx * sin + dy * cos;
                return 1000 * Math.Exp(-u * u / (2 * sigmaX * sigmaX) - v * v / (2 * sigmaY * sigmaY));
            });
        }

        public int Width { get; }
        public int Height { get; }
        public int[] Data { get; }
        public int NormalizedShift => Shift;
        public long Total { get; }
        public DateTime TimeStamp { get; set; } = new DateTime(2026, 1, 2, 3, 4, 5);
        public int BinningX { get; set; } = 2;
        public double PixelScaleXum { get; set; } = 4.4;
        public string Comment { get; set; } = "test";
        public double ExposureStamp { get; set; } = 12.5;
        public double GainStamp { get; set; } = -1;
        public double BlacklevelStamp { get; set; } = 3;
        public int OffsetX { get; set; } = 16;
        public int OffsetY { get; set; }
        public int OriginalBitsPerPixel { get; set; } = 12;
        public double OriginalGamma { get; set; } = 1;
        public ulong SequenceID { get; set; } = 7;

        public int AllocatedWidth => Width;

        public int AllocatedHeight => Height;

        public EvsaLix.Configuration.IPersistentStateDictionary GetState() => new EvsaLix.Configuration.PersistentStateDictionary();

        public void SetState(EvsaLix.Configuration.IPersistentStateDictionary state)
        {
        }

        /// <summary>
        /// Stores the value under the key's name and returns the same frame, so metadata can be
        /// chained onto a constructor call.
        /// </summary>
        public TestFrame With<T>(FrameMetadataKey<T> key, T value)
        {
            _metadata[key.Name] = value;
            return this;
        }

        public bool HasData => true;
        public ProcessingStatus AutoX => ProcessingStatus.Done;

        public T? GetMetadata<T>(FrameMetadataKey<T> key) where T : struct
        {
            // A key that was never set yields the key's DefaultValue rather than the type's
            // default.
            return TryGetMetadata(key, out T value) ? value : key.DefaultValue;
        }

        public void SetMetadata<T>(FrameMetadataKey<T> key, T value) => _metadata[key.Name] = value;

        public void ClearMetadata() => _metadata.Clear();

        public bool TryGetMetadata<T>(FrameMetadataKey<T> key, out T value)
        {
            var found = _metadata.TryGetValue(key.Name, out var stored);
            // The cast assumes that whatever is stored under this name has type T. A value stored
            // through another key with the same Name but a different type makes this cast throw.
            value = found ? (T)stored : default(T);
            return found;
        }
    }

    /// <summary>
    /// Only ApplicationType carries data; the version and file information are null.
    /// </summary>
    internal class ApplicationInfo : IApplicationInfo
    {
        public ApplicationTypes ApplicationType { get; set; }
        public IVersionInfo VersionInfo => null;
        public ApplicationFileInfo SetupFileInfo => null;
        public ApplicationFileInfo DataFileInfo => null;
    }

    /// <summary>
    /// The engine as a program creates it for an application, with the ways the tests reach it.
    /// </summary>
    internal class Engine
    {
        public Engine(ApplicationTypes application = ApplicationTypes.Undefined)
        {
            // The result factory receives the application type chosen for the test, and the
            // trunk's first argument is null.
            Trunk = new ResultEngineCLT(null, new ResultFactory(new ApplicationInfo { ApplicationType = application }));
        }

        public ResultEngineCLT Trunk { get; }

        public IResultProcessor Processor => (IResultProcessor)Trunk.GetInterfaceX("ResultProcessorInterface.Full Frame");

        public IManageProgrammableSettings Settings => (IManageProgrammableSettings)Trunk.GetInterfaceX("RESULT_SETTINGS");

        public T Service<T>(ResultEngineInterfaces key) => (T)Trunk.GetInterfaceX(key.ToString());

        public IResult Result(string name) => (IResult)Trunk.GetInterfaceX("Results." + name);

        /// <summary>
        /// A result whose Value is null throws, naming the result, instead of returning a number.
        /// </summary>
        public double Value(string name) => Result(name).Value ?? throw new InvalidOperationException(name + " has no value");

        public Engine Receive(IFrame frame)
        {
            Processor.ReceiveFrame(frame);
            return this;
        }

        public void Set(ProgrammableCalculationNames node, string key, object value)
        {
            // Wraps the single key and value in a new state dictionary and hands it over under the
            // node's enum name.
            Settings.AddSettings(node.ToString(), new PersistentStateDictionary { [key] = value });
        }
    }
}

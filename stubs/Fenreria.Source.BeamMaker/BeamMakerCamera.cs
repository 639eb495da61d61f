// Stands in for the software camera "BeamMaker" (Fenreria.Source.BeamMaker.dll): it renders a
// Gaussian spot of the widths (4 sigma diameters), angle and location set, its peak scaled by
// intensity and exposure and clipped at full scale, with the chosen noise, at 50 frames a
// second. The Hermite mode orders are kept but only the base mode is rendered.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.BeamMaker
{
    /// <summary>
    /// The software camera. Its trunk holds it under RAW_DATA_SOURCE, EGB and the
    /// BeamMakerInterfaces keys.
    /// </summary>
    public class BeamMakerCamera : SingletonRefObject, IRawDataSource, IEGB, IBeamMaker, IHermite, INoise, IBMBeamLocation
    {
        /// <summary>
        /// The exposure (ms) at which the peak is BeamIntensityScale of full scale.
        /// </summary>
        public const double ReferenceExposure = 1.0;

        private const double MinExposure = 0.01, MaxExposure = 1000.0;
        private const int FullScale = 65535;
        private static readonly TimeSpan FramePeriod = TimeSpan.FromMilliseconds(20);

        private readonly ServerChangeCollection<IRawDataSourceChange> _callbacks = new ServerChangeCollection<IRawDataSourceChange>();
        private readonly ServerChangeCollection<INoiseChange> _noiseCallbacks = new ServerChangeCollection<INoiseChange>();
        private readonly Dictionary<string, IRawFrame> _formats = new Dictionary<string, IRawFrame>();
        private readonly Random _random = new Random();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private TimeSpan _nextFrame;
        private double _exposure = ReferenceExposure;
        private NoiseDistribution _noiseType;
        private double _noiseDB = 50, _offsetDC;
        private bool _isOnline = true;

        public BeamMakerCamera()
        {
            var format = new RawFrame(640, 480, DataEncoding.Intel_16, 1, 1, BinType.Unsigned) { PixelScaleXum = 3.45, PixelScaleYum = 3.45 };
            AddCustomFrameFormat(format);
            FrameFormat = format;

            Trunk = new RawDataSourceCoreLogicTrunk();
            Trunk.AddInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString(), this);
            Trunk.AddInterfaceX(RawDataSourceInterfaces.EGB.ToString(), this);
            Trunk.AddInterfaceX(BeamMakerInterfaces.BEAMMAKER.ToString(), this);
            Trunk.AddInterfaceX(BeamMakerInterfaces.HERMITE.ToString(), this);
            Trunk.AddInterfaceX(BeamMakerInterfaces.BM_NOISE.ToString(), this);
            Trunk.AddInterfaceX(BeamMakerInterfaces.BEAMLOCATION.ToString(), this);
        }

        public ICoreLogicTrunk Trunk { get; }

        /// <summary>
        /// Setting it stands for the camera being unplugged or plugged back in.
        /// </summary>
        public bool IsOnline
        {
            get => _isOnline;
            set
            {
                if (_isOnline == value)
                    return;

                _isOnline = value;
                _callbacks.CallAll(cb => cb.CameraOnlineChanged(this));
            }
        }

        public IRawFrame FrameFormat { get; private set; }

        public void AddCustomFrameFormat(IRawFrame frameFormat)
        {
            _formats[frameFormat.Name] = frameFormat;
        }

        public void SetFrameFormatByName(string name)
        {
            FrameFormat = _formats.TryGetValue(name, out var format) ? format : throw new ArgumentException($"No frame format \"{name}\"", nameof(name));
        }

        public GeneratorType BeamType { get; set; }

        public double BeamIntensityScale { get; set; } = 0.85;

        public double BeamPower { get; set; }

        public double BeamWidthX { get; set; } = 500;

        public double BeamWidthY { get; set; } = 500;

        public double BeamAngle { get; set; }

        public int MTerms { get; set; }

        public int NTerms { get; set; }

        public NoiseDistribution NoiseType
        {
            get => _noiseType;
            set
            {
                _noiseType = value;
                _noiseCallbacks.CallAll(cb => cb.NoiseTypeChanged(this));
            }
        }

        public double NoiseDB
        {
            get => _noiseDB;
            set
            {
                _noiseDB = value;
                _noiseCallbacks.CallAll(cb => cb.NoiseDBChanged(this));
            }
        }

        public double OffsetDC
        {
            get => _offsetDC;
            set
            {
                _offsetDC = value;
                _noiseCallbacks.CallAll(cb => cb.OffsetDCChanged(this));
            }
        }

        public void GetNoiseDBRange(out double min, out double max, out double defaultValue)
        {
            (min, max, defaultValue) = (30, 70, 50);
        }

        public void GetOffsetDCRange(out double min, out double max, out double defaultValue)
        {
            (min, max, defaultValue) = (-10, 10, 0);
        }

        public double XLoc { get; set; } = 0.5;

        public double YLoc { get; set; } = 0.5;

        public void GetExposureRange(out double min, out double max, out double defaultValue, out string units)
        {
            (min, max, defaultValue, units) = (MinExposure, MaxExposure, ReferenceExposure, "ms");
        }

        public double Exposure
        {
            get => _exposure;
            set => _exposure = Math.Min(Math.Max(value, MinExposure), MaxExposure);
        }

        /// <summary>
        /// Waits for the next frame time, then renders the frame.
        /// </summary>
        public int[] GrabFrame()
        {
            var wait = _nextFrame - _clock.Elapsed;
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);
            _nextFrame = _clock.Elapsed + FramePeriod;
            return Render();
        }

        private int[] Render()
        {
            var format = FrameFormat;
            int width = format.Width, height = format.Height;
            double peak = BeamIntensityScale * Exposure / ReferenceExposure * FullScale;
            double noise = NoiseType == NoiseDistribution.Gaussian ? peak / Math.Pow(10, NoiseDB / 20) : 0;
            double offset = OffsetDC / 100 * FullScale;
            // exp(-2 r^2 / w^2) with the 1/e^2 radius w = D / 2, so the second-moment
            // diameter 4 sigma is D.
            double radiusX = BeamWidthX / 2, radiusY = BeamWidthY / 2;
            double cos = Math.Cos(BeamAngle), sin = Math.Sin(BeamAngle);
            double centreX = XLoc * width, centreY = YLoc * height;

            var data = new int[width * height];
            for (int y = 0; y < height; y++)
            {
                double dy = (y + 0.5 - centreY) * format.PixelScaleYum;
                for (int x = 0; x < width; x++)
                {
                    double dx = (x + 0.5 - centreX) * format.PixelScaleXum;
                    double value = offset;
                    if (radiusX > 0 && radiusY > 0)
                    {
                        double u = (dx * cos + dy * sin) / radiusX, v = (dy * cos - dx * sin) / radiusY;
                        value += peak * Math.Exp(-2 * (u * u + v * v));
                    }

                    if (noise > 0)
                        value += noise * Math.Sqrt(-2 * Math.Log(1 - _random.NextDouble())) * Math.Cos(2 * Math.PI * _random.NextDouble());

                    data[y * width + x] = (int)Math.Round(Math.Min(Math.Max(value, 0), FullScale));
                }
            }

            return data;
        }

        /// <summary>
        /// Takes camera (IRawDataSourceChange) and noise (INoiseChange) callbacks.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IRawDataSourceChange) | _noiseCallbacks.AddCallback(callback as INoiseChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IRawDataSourceChange) | _noiseCallbacks.RemoveCallback(callback as INoiseChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            (callback as IRawDataSourceChange)?.CameraOnlineChanged(this);
            if (callback is INoiseChange noise)
            {
                noise.NoiseTypeChanged(this);
                noise.NoiseDBChanged(this);
                noise.OffsetDCChanged(this);
            }
        }
    }
}

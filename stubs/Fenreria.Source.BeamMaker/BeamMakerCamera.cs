// Stands in for the software camera "BeamMaker" (Fenreria.Source.BeamMaker.dll): it renders a
// Gaussian spot of the widths (4 sigma diameters), angle and location set, its peak scaled by
// intensity and exposure and clipped at full scale, with the chosen noise, at 50 frames a
// second; gain, gamma and black level act on each pixel. With its trigger input on it takes a
// frame only after an edge on TriggerInput. The Hermite mode orders are kept but only the base
// mode is rendered.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using EvsaLix.Configuration;
using Fenreria.Interfaces.BeamMaker;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Profiling.Client;
using Fenreria.Interfaces.RawDataSource;
using Fenreria.Interfaces.RawDataSource.Config;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Source.BeamMaker
{
    /// <summary>
    /// The software camera. Its trunk holds it under RAW_DATA_SOURCE, EGB, ITrigger and the
    /// BeamMakerInterfaces keys.
    /// </summary>
    public class BeamMakerCamera : SingletonRefObject, IRawDataSource, IEGB, ITrigger, IBeamMaker, IHermite, INoise, IBMBeamLocation, IPersistent
    {
        /// <summary>
        /// The exposure (ms) at which the peak is BeamIntensityScale of full scale.
        /// </summary>
        public const double ReferenceExposure = 1.0;

        private const double MinExposure = 0.01, MaxExposure = 1000.0, MinGain = 1, MaxGain = 10, MaxDelay = 1000;
        private const int MaxBlacklevel = 1000;
        private static readonly TimeSpan TriggerWait = TimeSpan.FromMilliseconds(100);
        private const int FullScale = 65535;
        private static readonly TimeSpan FramePeriod = TimeSpan.FromMilliseconds(20);

        private readonly ServerChangeCollection<IRawDataSourceChange> _callbacks = new ServerChangeCollection<IRawDataSourceChange>();
        private readonly ServerChangeCollection<INoiseChange> _noiseCallbacks = new ServerChangeCollection<INoiseChange>();
        private readonly ServerChangeCollection<IEGBChange> _egbCallbacks = new ServerChangeCollection<IEGBChange>();
        private readonly ServerChangeCollection<IGammaChange> _gammaCallbacks = new ServerChangeCollection<IGammaChange>();
        private readonly ServerChangeCollection<ITriggerChange> _triggerCallbacks = new ServerChangeCollection<ITriggerChange>();
        private readonly Queue<TimeSpan> _triggers = new Queue<TimeSpan>();
        private double _gain = MinGain, _gamma = 1, _triggerInDelay, _triggerOutDelay;
        private int _blacklevel;
        private bool _triggerIn, _triggerOut, _triggerInput;
        private TriggerPolarity _triggerInPolarity;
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
            CurrentFrameFormat = format;

            Trunk = new RawDataSourceCoreLogicTrunk();
            Trunk.AddInterfaceX(RawDataSourceInterfaces.RAW_DATA_SOURCE.ToString(), this);
            Trunk.AddInterfaceX(RawDataSourceInterfaces.EGB.ToString(), this);
            Trunk.AddInterfaceX(RawDataSourceInterfaces.ITrigger.ToString(), this);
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

        public IDSInfo DataSourceInfo { get; } = new DSInfo(BeamMakerExtensions.DataSourceName, BeamMakerProvider.SerialNumber);

        public IRawFrame CurrentFrameFormat { get; private set; }

        public void AddCustomFrameFormat(IRawFrame frameFormat)
        {
            _formats[frameFormat.Name] = frameFormat;
        }

        public void SetFrameFormatByName(string name)
        {
            CurrentFrameFormat = _formats.TryGetValue(name, out var format) ? format : throw new ArgumentException($"No frame format \"{name}\"", nameof(name));
            _callbacks.CallAll(cb => cb.FrameFormatChanged(this));
        }

        public double Gamma
        {
            get => _gamma;
            set
            {
                _gamma = value > 0 ? value : throw new ArgumentOutOfRangeException(nameof(value), value, "Gamma must be positive");
                _gammaCallbacks.CallAll(cb => cb.GammaChanged(this));
            }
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
            set
            {
                _exposure = Math.Min(Math.Max(value, MinExposure), MaxExposure);
                _egbCallbacks.CallAll(cb => cb.ExposureChanged(this));
            }
        }

        public void GetGainRange(out double min, out double max, out double defaultValue, out string units)
        {
            (min, max, defaultValue, units) = (MinGain, MaxGain, MinGain, "x");
        }

        public double Gain
        {
            get => _gain;
            set
            {
                _gain = Math.Min(Math.Max(value, MinGain), MaxGain);
                _egbCallbacks.CallAll(cb => cb.GainChanged(this));
            }
        }

        public void GetBlacklevelRange(out int min, out int max)
        {
            (min, max) = (0, MaxBlacklevel);
        }

        public int Blacklevel
        {
            get => _blacklevel;
            set
            {
                _blacklevel = Math.Min(Math.Max(value, 0), MaxBlacklevel);
                _egbCallbacks.CallAll(cb => cb.BlacklevelChanged(this));
            }
        }

        public bool TriggerIn
        {
            get => _triggerIn;
            set
            {
                lock (_triggers)
                {
                    _triggerIn = value;
                    _triggers.Clear();
                }

                _triggerCallbacks.CallAll(cb => cb.TriggerInChanged(this));
            }
        }

        public TriggerPolarity TriggerInPolarity
        {
            get => _triggerInPolarity;
            set
            {
                _triggerInPolarity = value;
                _triggerCallbacks.CallAll(cb => cb.TriggerInPolarityChanged(this));
            }
        }

        public double TriggerInDelay
        {
            get => _triggerInDelay;
            set
            {
                _triggerInDelay = Math.Min(Math.Max(value, 0), MaxDelay);
                _triggerCallbacks.CallAll(cb => cb.TriggerInDelayChanged(this));
            }
        }

        public void GetTriggerInDelayRange(out double min, out double max, out string unit)
        {
            (min, max, unit) = (0, MaxDelay, "ms");
        }

        public bool SupportsTriggerOut => true;

        public bool TriggerOut
        {
            get => _triggerOut;
            set
            {
                _triggerOut = value;
                _triggerCallbacks.CallAll(cb => cb.TriggerOutChanged(this));
            }
        }

        public double TriggerOutDelay
        {
            get => _triggerOutDelay;
            set
            {
                _triggerOutDelay = Math.Min(Math.Max(value, 0), MaxDelay);
                _triggerCallbacks.CallAll(cb => cb.TriggerOutDelayChanged(this));
            }
        }

        public void GetTriggerOutDelayRange(out double min, out double max, out string unit)
        {
            (min, max, unit) = (0, MaxDelay, "ms");
        }

        /// <summary>
        /// The level of the trigger input line; a change from low to high is a Positive edge, from
        /// high to low a Negative one.
        /// </summary>
        public bool TriggerInput
        {
            get => _triggerInput;
            set
            {
                lock (_triggers)
                {
                    bool edge = _triggerInput != value && value == (TriggerInPolarity == TriggerPolarity.Positive);
                    _triggerInput = value;
                    if (edge && _triggerIn)
                        _triggers.Enqueue(_clock.Elapsed + TimeSpan.FromMilliseconds(TriggerInDelay));
                }
            }
        }

        /// <summary>
        /// The pulses given on the trigger output, one TriggerOutDelay after each frame started
        /// while TriggerOut was on.
        /// </summary>
        public int TriggerOutPulses { get; private set; }

        /// <summary>
        /// Waits for the next frame time, then renders the frame. With the trigger input on, the
        /// frame time is the delay after the next trigger edge: null when none comes within a
        /// tenth of a second.
        /// </summary>
        public int[] GrabFrame()
        {
            TimeSpan? triggered = null;
            if (TriggerIn)
            {
                var deadline = _clock.Elapsed + TriggerWait;
                while (triggered == null)
                {
                    lock (_triggers)
                        triggered = _triggers.Count > 0 ? _triggers.Dequeue() : (TimeSpan?)null;
                    if (triggered == null && _clock.Elapsed >= deadline)
                        return null;
                    if (triggered == null)
                        Thread.Sleep(1);
                }
            }

            var wait = (triggered ?? _nextFrame) - _clock.Elapsed;
            if (wait > TimeSpan.Zero)
                Thread.Sleep(wait);
            _nextFrame = _clock.Elapsed + FramePeriod;
            if (TriggerOut)
                TriggerOutPulses++;
            return Render();
        }

        private int[] Render()
        {
            var format = CurrentFrameFormat;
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

                    value = Math.Max(value * Gain, 0);
                    if (Gamma != 1)
                        value = FullScale * Math.Pow(Math.Min(value / FullScale, 1), Gamma);
                    data[y * width + x] = (int)Math.Round(Math.Min(value + Blacklevel, FullScale));
                }
            }

            return data;
        }

        /// <summary>
        /// The camera's settings: frame format, exposure, gain, black level, gamma and trigger.
        /// </summary>
        public IPersistentStateDictionary GetState()
        {
            return new PersistentStateDictionary
            {
                { "FrameFormat", CurrentFrameFormat.Name }, { nameof(Exposure), Exposure }, { nameof(Gain), Gain },
                { nameof(Blacklevel), Blacklevel }, { nameof(Gamma), Gamma }, { nameof(TriggerIn), TriggerIn },
                { nameof(TriggerInPolarity), TriggerInPolarity }, { nameof(TriggerInDelay), TriggerInDelay },
                { nameof(TriggerOut), TriggerOut }, { nameof(TriggerOutDelay), TriggerOutDelay },
            };
        }

        /// <summary>
        /// Takes each setting the state has; a format the camera does not offer is left out.
        /// </summary>
        public void SetState(IPersistentStateDictionary state)
        {
            if (state.TryGetValue("FrameFormat", out string format) && _formats.ContainsKey(format))
                SetFrameFormatByName(format);
            if (state.TryGetValue(nameof(Exposure), out double exposure))
                Exposure = exposure;
            if (state.TryGetValue(nameof(Gain), out double gain))
                Gain = gain;
            if (state.TryGetValue(nameof(Blacklevel), out int blacklevel))
                Blacklevel = blacklevel;
            if (state.TryGetValue(nameof(Gamma), out double gamma))
                Gamma = gamma;
            if (state.TryGetValue(nameof(TriggerIn), out bool triggerIn))
                TriggerIn = triggerIn;
            if (state.TryGetValue(nameof(TriggerInPolarity), out TriggerPolarity polarity))
                TriggerInPolarity = polarity;
            if (state.TryGetValue(nameof(TriggerInDelay), out double inDelay))
                TriggerInDelay = inDelay;
            if (state.TryGetValue(nameof(TriggerOut), out bool triggerOut))
                TriggerOut = triggerOut;
            if (state.TryGetValue(nameof(TriggerOutDelay), out double outDelay))
                TriggerOutDelay = outDelay;
        }

        /// <summary>
        /// Takes camera (IRawDataSourceChange), noise (INoiseChange), exposure/gain/black level
        /// (IEGBChange), gamma (IGammaChange) and trigger (ITriggerChange) callbacks.
        /// </summary>
        public bool AddCallback(IServerChange callback)
        {
            return _callbacks.AddCallback(callback as IRawDataSourceChange) | _noiseCallbacks.AddCallback(callback as INoiseChange)
                | _egbCallbacks.AddCallback(callback as IEGBChange) | _gammaCallbacks.AddCallback(callback as IGammaChange)
                | _triggerCallbacks.AddCallback(callback as ITriggerChange);
        }

        public bool RemoveCallback(IServerChange callback)
        {
            return _callbacks.RemoveCallback(callback as IRawDataSourceChange) | _noiseCallbacks.RemoveCallback(callback as INoiseChange)
                | _egbCallbacks.RemoveCallback(callback as IEGBChange) | _gammaCallbacks.RemoveCallback(callback as IGammaChange)
                | _triggerCallbacks.RemoveCallback(callback as ITriggerChange);
        }

        public void EventRefresh(IServerChange callback)
        {
            (callback as IRawDataSourceChange)?.CameraOnlineChanged(this);
            (callback as IRawDataSourceChange)?.FrameFormatChanged(this);
            (callback as IGammaChange)?.GammaChanged(this);
            if (callback is IEGBChange egb)
            {
                egb.ExposureRangeChanged(this);
                egb.ExposureChanged(this);
                egb.GainChanged(this);
                egb.BlacklevelChanged(this);
            }

            if (callback is ITriggerChange trigger)
            {
                trigger.TriggerInChanged(this);
                trigger.TriggerOutChanged(this);
                trigger.TriggerInPolarityChanged(this);
                trigger.TriggerInDelayRangeChanged(this);
                trigger.TriggerInDelayChanged(this);
                trigger.TriggerOutDelayChanged(this);
            }

            if (callback is INoiseChange noise)
            {
                noise.NoiseTypeChanged(this);
                noise.NoiseDBChanged(this);
                noise.OffsetDCChanged(this);
            }
        }
    }
}

using System;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.Translator
{
    /// <summary>
    /// Translates pixel positions on the engine's frames into lengths from an origin pixel, in
    /// the beam-width units of the translation settings: a pixel is the frame's pixel pitch
    /// (binning times the sensor's pixel size, as the frameInfoPixelScale result gives it),
    /// divided by the optical scale where that is enabled. Before the first frame a pixel is
    /// one micrometre. Tells its listeners (<see cref="ITranslatorStateChange"/>) when the units,
    /// the pitch or the frame's height change.
    /// </summary>
    public abstract class CoordinateTranslator : MarshalByRefObject, ITranslateResults, ISupportServerChange, IResultProcessingChange
    {
        private readonly ServerChangeCollection<ITranslatorStateChange> _callbacks = new ServerChangeCollection<ITranslatorStateChange>();
        private readonly ResultEngineCLT _engine;
        private readonly IOpticalScale _opticalScale;
        private LengthUnits _units;
        private double _pixelPitch = 1;
        private int _height = 1;

        protected CoordinateTranslator(ResultEngineCLT engine, TranslationSettings settings)
        {
            _engine = engine;
            _opticalScale = engine.GetInterfaceX(ResultEngineInterfaces.OpticalScale.ToString()) as IOpticalScale;
            (engine.GetInterfaceX(ResultEngineInterfaces.ProcessorMonitor.ToString()) as ISupportServerChange)?.AddCallback(this);
            settings.ObserveBeamWidthUnits().Subscribe(u =>
            {
                _units = u;
                _callbacks.CallAll(c => c.StateChange(this));
            });
        }

        public string Units => UnitHelper.GetLengthUnitString(_units);

        public string DefaultFormat => UnitTranslator.FormatFor(_units);

        /// <summary>
        /// The frame's height in pixels.
        /// </summary>
        protected int Height => _height;

        /// <summary>
        /// The pixel the lengths are measured from.
        /// </summary>
        protected abstract double Origin { get; }

        /// <summary>
        /// 1 when the axis counts the way the pixels do, -1 when it counts against them.
        /// </summary>
        protected abstract double Direction { get; }

        private double Scale => _opticalScale != null && _opticalScale.Enabled ? _opticalScale.ScaleValue : 1;

        public double Translate(double value) =>
            Direction * (value - Origin) * _pixelPitch * 1e-6 / Scale / UnitTranslator.Meters(_units);

        public double TranslateToBase(double value) => TranslateToBase(value, Origin, _units, _pixelPitch, Scale);

        /// <summary>
        /// A length in the units given, from the origin pixel given, back into a pixel position
        /// on a frame of the pixel pitch (micrometres) and optical scale given.
        /// </summary>
        public double TranslateToBase(double value, double origin, LengthUnits units, double pixelPitch, double opticalScale) =>
            origin + Direction * value * UnitTranslator.Meters(units) * opticalScale / (pixelPitch * 1e-6);

        /// <summary>
        /// The frame the engine starts on sets the pitch and the height.
        /// </summary>
        public void ProcessingStarted(object sender)
        {
            var frame = _engine.Frame;
            if (frame == null)
                return;

            var pitch = frame.BinningX * frame.PixelScaleXum;
            pitch = pitch > 0 ? pitch : 1;
            if (pitch == _pixelPitch && frame.Height == _height)
                return;

            _pixelPitch = pitch;
            _height = frame.Height;
            _callbacks.CallAll(c => c.StateChange(this));
        }

        public void ProcessingFinished(object sender)
        {
        }

        public bool AddCallback(IServerChange callback) => _callbacks.AddCallback(callback as ITranslatorStateChange);

        public bool RemoveCallback(IServerChange callback) => _callbacks.RemoveCallback(callback as ITranslatorStateChange);

        public void EventRefresh(IServerChange callback) => (callback as ITranslatorStateChange)?.StateChange(this);
    }

    /// <summary>
    /// X positions: from the frame's first column, rightwards.
    /// </summary>
    public class XCoordTranslator : CoordinateTranslator, IXCoordTranslator
    {
        public XCoordTranslator(ResultEngineCLT engine, TranslationSettings settings)
            : base(engine, settings)
        {
        }

        protected override double Origin => 0;

        protected override double Direction => 1;
    }

    /// <summary>
    /// Y positions: from the frame's last row, upwards.
    /// </summary>
    public class YCoordTranslator : CoordinateTranslator, IYCoordTranslator
    {
        public YCoordTranslator(ResultEngineCLT engine, TranslationSettings settings)
            : base(engine, settings)
        {
        }

        protected override double Origin => Height - 1;

        protected override double Direction => -1;
    }
}

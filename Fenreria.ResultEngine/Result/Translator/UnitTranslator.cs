using System;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Result.Translator
{
    /// <summary>
    /// Translates lengths from their base unit into the units chosen in the translation settings,
    /// and tells its listeners (<see cref="ITranslatorStateChange"/>) when those units change.
    /// </summary>
    public abstract class UnitTranslator : MarshalByRefObject, ITranslateResults, ISupportServerChange
    {
        private readonly ServerChangeCollection<ITranslatorStateChange> _callbacks = new ServerChangeCollection<ITranslatorStateChange>();
        private readonly double _baseMeters;
        private LengthUnits _units;

        protected UnitTranslator(double baseMeters, IObservable<LengthUnits> units)
        {
            _baseMeters = baseMeters;
            units.Subscribe(u =>
            {
                _units = u;
                _callbacks.CallAll(c => c.StateChange(this));
            });
        }

        public string Units => UnitHelper.GetLengthUnitString(_units);

        /// <summary>
        /// Four significant digits for the usual sizes in the units shown.
        /// </summary>
        public string DefaultFormat => FormatFor(_units);

        public double Translate(double value) => value * _baseMeters / Meters(_units);

        public double TranslateToBase(double value) => value * Meters(_units) / _baseMeters;

        internal static string FormatFor(LengthUnits units) => units == LengthUnits.Micrometers ? "F1" : units == LengthUnits.Millimeters ? "F3" : "F5";

        internal static double Meters(LengthUnits units)
        {
            switch (units)
            {
                case LengthUnits.Micrometers:
                    return 1e-6;
                case LengthUnits.Millimeters:
                    return 1e-3;
                case LengthUnits.Centimeters:
                    return 1e-2;
                case LengthUnits.Meters:
                    return 1;
                case LengthUnits.Inches:
                    return 0.0254;
                default:
                    throw new ArgumentOutOfRangeException(nameof(units), units, null);
            }
        }

        public bool AddCallback(IServerChange callback) => _callbacks.AddCallback(callback as ITranslatorStateChange);

        public bool RemoveCallback(IServerChange callback) => _callbacks.RemoveCallback(callback as ITranslatorStateChange);

        public void EventRefresh(IServerChange callback) => (callback as ITranslatorStateChange)?.StateChange(this);
    }

    /// <summary>
    /// Beam widths and other lengths on the frame: micrometres into the beam-width units.
    /// </summary>
    public class LengthTranslator : UnitTranslator, ILengthTranslator
    {
        public LengthTranslator(TranslationSettings settings)
            : base(1e-6, settings.ObserveBeamWidthUnits())
        {
        }
    }

    /// <summary>
    /// Distances along the beam: millimetres into the distance units.
    /// </summary>
    public class DistanceTranslator : UnitTranslator, IDistanceTranslator
    {
        public DistanceTranslator(TranslationSettings settings)
            : base(1e-3, settings.ObserveDistanceUnits())
        {
        }
    }
}

using System;
using EvsaLix.Results.Translation;

namespace Fenreria.Result.Translator
{
    /// <summary>
    /// Powers and energies: the engine's watts (or joules) in the power units chosen in the
    /// translation settings, the unit's prefix put before the symbol (mW, mJ, mJ/cm²).
    /// </summary>
    public class PowerEnergyTranslator : MarshalByRefObject, ITranslateResults
    {
        private readonly string _symbol;
        private PowerUnits _units;

        public PowerEnergyTranslator(TranslationSettings settings, string symbol)
        {
            _symbol = symbol;
            settings.ObservePowerUnits().Subscribe(u => _units = u);
        }

        public string Units => UnitHelper.GetPowerUnitString(Scale).TrimEnd('W') + _symbol;

        public string DefaultFormat => "G4";

        /// <summary>
        /// The units whose prefix values are shown with.
        /// </summary>
        protected virtual PowerUnits Scale => _units;

        public double Translate(double value) => value / Watts(Scale);

        public double TranslateToBase(double value) => value * Watts(Scale);

        internal static double Watts(PowerUnits units)
        {
            switch (units)
            {
                case PowerUnits.Nanowatts:
                    return 1e-9;
                case PowerUnits.Microwatts:
                    return 1e-6;
                case PowerUnits.Milliwatts:
                    return 1e-3;
                case PowerUnits.Watts:
                    return 1;
                case PowerUnits.Kilowatts:
                    return 1e3;
                default:
                    throw new ArgumentOutOfRangeException(nameof(units), units, null);
            }
        }
    }

    /// <summary>
    /// One result's fluences in J/cm², prefixed as the power units are unless an override says
    /// otherwise (<see cref="EnergyUnitQuantifier.None"/>: no prefix).
    /// </summary>
    public class FluenceTranslator : PowerEnergyTranslator, IFluenceTranslator
    {
        public FluenceTranslator(TranslationSettings settings)
            : base(settings, "J/cm²")
        {
        }

        public EnergyUnitQuantifier? QuantifierOverride { get; set; }

        protected override PowerUnits Scale => QuantifierOverride == EnergyUnitQuantifier.None ? PowerUnits.Watts : base.Scale;
    }

    /// <summary>
    /// Values shown as they are, in the one unit their calculation gives them.
    /// </summary>
    public class FixedUnitTranslator : MarshalByRefObject, ITranslateResults
    {
        public FixedUnitTranslator(string units, string defaultFormat)
        {
            Units = units;
            DefaultFormat = defaultFormat;
        }

        public string Units { get; }

        public string DefaultFormat { get; }

        public double Translate(double value) => value;

        public double TranslateToBase(double value) => value;
    }
}

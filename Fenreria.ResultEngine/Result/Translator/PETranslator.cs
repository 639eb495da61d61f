using System;
using EvsaLix.Results.Translation;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;

namespace Fenreria.Result.Translator
{
    /// <summary>
    /// Pixel values of the engine's frames as power or energy: times the energy monitor's factor
    /// from counts to watts or joules (as the power/energy results take it), in the power units
    /// of the translation settings (joules for energy).
    /// </summary>
    public class PETranslator : MarshalByRefObject, ITranslateResults, IPETranslator
    {
        private readonly IEnergyMonitor _energyMonitor;
        private readonly TranslationSettings _settings;

        public PETranslator(ResultEngineCLT engine, TranslationSettings settings)
        {
            _energyMonitor = engine.GetInterfaceX(ResultEngineInterfaces.EnergyMonitor.ToString()) as IEnergyMonitor;
            _settings = settings;
        }

        public string Units
        {
            get
            {
                var units = UnitHelper.GetPowerUnitString(_settings.PowerUnits);
                return _energyMonitor?.EMType == EnergyMonitorType.Energy ? units.Replace("W", "J") : units;
            }
        }

        public string DefaultFormat => "G4";

        public double Translate(double value) => value * (_energyMonitor?.Multiplier ?? 1) / PowerEnergyTranslator.Watts(_settings.PowerUnits);

        public double TranslateToBase(double value) => value * PowerEnergyTranslator.Watts(_settings.PowerUnits) / (_energyMonitor?.Multiplier ?? 1);
    }
}

/*
 * Computes an average pulse power result from the dependent "powerEnergyTotal" value, a
 * programmable pulse rate and the energy monitor's multiplier. Two routers carry change events:
 * the settings router delivers pulse-rate changes, and the energy-monitor router delivers
 * power/energy mode and state changes. Each handler updates a cached field and clears _upToDate.
 * InitializeDependentResults must run before Calculate or Dispose, because it fetches the total
 * and both event sources, then registers and refreshes both routers.
 */
using EvsaLix.Application;
using EvsaLix.Configuration;
using EvsaLix.Results;
using Fenreria.Interfaces;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.ResultEngine;
using Fenreria.Shared;
using Fenreria.Shared.Routers.ResultEngine;
using Fenreria.TreePattern.Interfaces;

namespace ResultsLib.PowerEnergy
{
    [DisallowedApplications(ApplicationTypes.HPCamAnalyzer1xxx, ApplicationTypes.DynamicPhaseMeasurement, ApplicationTypes.LegacyHPCam)]
    public class AveragePulsePower : Calculation, IProgrammableCalculation
    {
        private IResult _avgPulsePwr;
        private IResult _total;
        private ProgrammableCalculationChangeRouter _settingsChangeRouter;
        private ISupportServerChange _energyMonitor;
        private EnergyMonitorChangeRouter _energyMonitorChangeRouter;
        private IManageProgrammableSettings _settingsManager;

        /// <summary>
        /// Pulse rate read from the programmable settings; zero, the initial value, makes Calculate
        /// produce null.
        /// </summary>
        private double _pulseRate;
        /// <summary>
        /// True only while the monitor reports EnergyMonitorType.Energy; power mode makes Calculate
        /// produce null.
        /// </summary>
        private bool _energy;
        /// <summary>
        /// Scale copied from the energy monitor on each state change; starts at 1.0 so the product
        /// is unscaled until the monitor reports.
        /// </summary>
        private double _multiplier;

        public AveragePulsePower()
        {
            _settingsChangeRouter = new ProgrammableCalculationChangeRouter();
            _energyMonitorChangeRouter = new EnergyMonitorChangeRouter();
            _multiplier = 1.0;
            Name = ProgrammableCalculationNames.AveragePulsePowerCalculationName.ToString();
            DefaultGroup = "powerEnergy";
            _avgPulsePwr = AddResult("avgPulsePower", ResultType.Power);
            _avgPulsePwr.ISO = true;
            _avgPulsePwr.ISOReference = "11145 3.47";
            _avgPulsePwr.Group = DefaultGroup;
            _settingsChangeRouter.PulseRateSettingsChange += PulseRateSettingsChange;
            _energyMonitorChangeRouter.PowerEnergyChange += PowerEnergyChange;
            _energyMonitorChangeRouter.StateChange += _energyMonitorChangeRouter_StateChange;
        }

        /// <summary>
        /// Copies the monitor's multiplier and forces a recalculation; a sender that is not an
        /// IEnergyMonitor throws.
        /// </summary>
        private void _energyMonitorChangeRouter_StateChange(object sender)
        {
            var em = sender as IEnergyMonitor;
            if (em == null)
            {
                throw new System.InvalidOperationException("Expecting an IEnergyMonitor here");
            }
            _multiplier = em.Multiplier;
            _upToDate = false;
        }

        private void PowerEnergyChange(object sender)
        {
            var eMonitor = sender as IEnergyMonitor;
            if (eMonitor == null)
            {
                throw new System.InvalidOperationException("Expecting an IEnergyMonitor here");
            }
            _energy = eMonitor.EMType == EnergyMonitorType.Energy;
            _upToDate = false;
        }

        /// <summary>
        /// Re-reads this calculation's settings by its name from the manager, then marks the result
        /// stale.
        /// </summary>
        private void PulseRateSettingsChange(object sender)
        {
            var settings = sender as IManageProgrammableSettings;
            if (settings == null)
            {
                throw new System.InvalidOperationException("Expecting a ProgrammableSettingsManager here");
            }
            SetProgrammableSettings(settings.GetSettings(ProgrammableCalculationNames.AveragePulsePowerCalculationName.ToString()));
            _upToDate = false;
        }

        public override void Calculate()
        {
            // Example: total 0.002, pulse rate 10 and multiplier 1 give 0.02. A null total also
            // gives null through the lifted arithmetic.
            _avgPulsePwr.Value = _energy && _pulseRate != 0 ? _total.Value * _pulseRate * _multiplier : default(double?);
        }

        public override void InitializeDependentResults()
        {
            _total = GetDependentResult("powerEnergyTotal");
            _settingsManager = _engine.GetInterfaceX(ResultEngineInterfaces.ProgrammableSettingsManager.ToString()) as IManageProgrammableSettings;

            if (_settingsManager == null)
            {
                throw new System.InvalidOperationException(Name + " calculation is unable to find the result settings");
            }

            // The as-cast requires the settings manager to also implement ISupportServerChange.
            var temp = _settingsManager as ISupportServerChange;
            if (!temp.AddCallback(_settingsChangeRouter))
            {
                throw new System.InvalidOperationException(Name + " calculation failed to register for settings change events");
            }

            temp.EventRefresh(_settingsChangeRouter);

            // The energy monitor is found and registered the same way; a missing monitor or a
            // failed registration throws.
            _energyMonitor = _engine.GetInterfaceX(ResultEngineInterfaces.EnergyMonitor.ToString()) as ISupportServerChange;
            if (_energyMonitor == null)
            {
                throw new System.InvalidOperationException("AveragePulsePower is unable to the energy monitor");
            }

            if (!_energyMonitor.AddCallback(_energyMonitorChangeRouter))
            {
                throw new System.InvalidOperationException("AveragePulsePower is unable to register for power/energy change events");
            }

            _energyMonitor.EventRefresh(_energyMonitorChangeRouter);
        }

        /// <summary>
        /// Relies on InitializeDependentResults having assigned _settingsManager and
        /// _energyMonitor.
        /// </summary>
        public override void Dispose()
        {
            ((ISupportServerChange)_settingsManager).RemoveCallback(_settingsChangeRouter);
            _energyMonitor.RemoveCallback(_energyMonitorChangeRouter);
            base.Dispose();
        }

        #region IProgrammableCalculation Implementation

        /// <summary>
        /// A stored pulse rate is cast to double and cached. Without one, the current values are
        /// written back as this calculation's defaults. The handler is detached while they are
        /// stored, so a change event raised by AddSettings cannot re-enter this method.
        /// </summary>
        public void SetProgrammableSettings(IPersistentStateDictionary nodes)
        {
            if (nodes.ContainsKey(PulseSettings.PulseRate.ToString()))
            {
                _pulseRate = (double)nodes[PulseSettings.PulseRate.ToString()];
            }
            else
            {
                _settingsChangeRouter.PulseRateSettingsChange -= PulseRateSettingsChange;
                var defaultSettings = GetProgrammableSettings();
                _settingsManager.AddSettings(ProgrammableCalculationNames.AveragePulsePowerCalculationName.ToString(), defaultSettings);
                _settingsChangeRouter.PulseRateSettingsChange += PulseRateSettingsChange;
            }
        }

        /// <summary>
        /// Holds only the pulse rate, which is what SetProgrammableSettings stores as defaults.
        /// </summary>
        public IPersistentStateDictionary GetProgrammableSettings()
        {
            var settings = new PersistentStateDictionary();
            settings[PulseSettings.PulseRate.ToString()] = _pulseRate;
            return settings;
        }
        #endregion
    }
}

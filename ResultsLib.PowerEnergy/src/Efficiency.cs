/*
 * Computes efficiency as the dependent "powerEnergyTotal_PE_" value divided by a programmable
 * expected output. It does so only while the energy monitor's mode matches the mode stored with
 * that expected output. Settings changes and monitor mode changes arrive through two routers wired
 * in the constructor, and their handlers cache the expected output, the expected mode and the
 * current mode. InitializeDependentResults must run first: it fetches the total, the settings
 * manager and the monitor, registers and refreshes both routers, and throws if any step fails.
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
using System;

namespace ResultsLib.PowerEnergy
{
    [DisallowedApplications(ApplicationTypes.HPCamAnalyzer1xxx, ApplicationTypes.DynamicPhaseMeasurement, ApplicationTypes.LegacyHPCam)]
    public class Efficiency : Calculation, IProgrammableCalculation
    {   
        private IResult _efficiency;
        private IResult _total;
        /// <summary>
        /// Zero, the initial value, makes Calculate return null instead of dividing.
        /// </summary>
        private double _expectedOutput;
        /// <summary>
        /// Mode in which the expected output is stated; Calculate compares it with _PE.
        /// </summary>
        private EnergyMonitorType _expectedPE;
        private ProgrammableCalculationChangeRouter _settingsChangeRouter;
        private EnergyMonitorChangeRouter _eMonitorChangeRouter;
        private IManageProgrammableSettings _settingsManager;
        private ISupportServerChange _eMonitor;
        /// <summary>
        /// Mode most recently reported by the energy monitor.
        /// </summary>
        private EnergyMonitorType _PE;

        public Efficiency()
        {
            _settingsChangeRouter = new ProgrammableCalculationChangeRouter();
            _eMonitorChangeRouter = new EnergyMonitorChangeRouter();
            Name = ProgrammableCalculationNames.EfficiencyCalculationName.ToString();
            DefaultGroup = "powerEnergy";
            _efficiency = AddResult("efficiency", ResultType.EfficiencyPercent);
            _efficiency.ISO = true;
            _efficiency.ISOReference = "11145 3.17";
            _efficiency.Group = DefaultGroup;
            _settingsChangeRouter.EfficiencySettingsChange += EfficiencySettingsChange;
            _eMonitorChangeRouter.PowerEnergyChange += PowerEnergyChange;
        }

        private void PowerEnergyChange(object sender)
        {
            var eMonitor = sender as IEnergyMonitor;
            if (eMonitor == null)
            {
                throw new System.InvalidOperationException("Expecting an IEnergyMonitor here");
            }
            // Clears _upToDate only when the mode really changes, for example Power to Energy. A
            // repeated report of the same mode leaves it unchanged.
            _upToDate &= _PE == eMonitor.EMType;
            _PE = eMonitor.EMType;
        }

        private void EfficiencySettingsChange(object sender)
        {
            var settings = sender as IManageProgrammableSettings;
            if (settings == null)
            {
                throw new System.InvalidOperationException("Expecting a ProgrammableSettingsManager here");
            }
            // Reloads this calculation's settings by name and marks the result stale.
            SetProgrammableSettings(settings.GetSettings(ProgrammableCalculationNames.EfficiencyCalculationName.ToString()));
            _upToDate = false;
        }

        public override void InitializeDependentResults()
        {
            _total = GetDependentResult("powerEnergyTotal_PE_");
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


            _eMonitor = _engine.GetInterfaceX(ResultEngineInterfaces.EnergyMonitor.ToString()) as ISupportServerChange;
            if (_eMonitor == null)
            {
                throw new System.InvalidOperationException("Efficiency is unable to the energy monitor");
            }

            if (!_eMonitor.AddCallback(_eMonitorChangeRouter))
            {
                throw new System.InvalidOperationException("Efficiency is unable to register for power/energy change events");
            }

            _eMonitor.EventRefresh(_eMonitorChangeRouter);
        }

        public override void Dispose()
        {
            // The null checks let Dispose run even when initialization stopped before both sources
            // were registered.
            if (_settingsManager != null && _settingsChangeRouter != null)
            {
                ((ISupportServerChange)_settingsManager).RemoveCallback(_settingsChangeRouter);
            }
            if (_eMonitor != null && _eMonitorChangeRouter != null)
            {
                _eMonitor.RemoveCallback(_eMonitorChangeRouter);
            }
            base.Dispose();
        }

        public override void Calculate()
        {
            // Example: a total of 0.8 with an expected output of 1.0 in the matching mode gives
            // 0.8. A mode mismatch or a zero expected output gives null, and a null total also
            // yields null.
            if (_PE == _expectedPE && _expectedOutput != 0)
            {
                _efficiency.Value = _total.Value / _expectedOutput;
            }
            else
            {
                _efficiency.Value = null;
            }
        }

        #region IProgrammableCalculation Implementation
        /// <summary>
        /// The expected mode is read only when an expected output is present. Without an expected
        /// output, the current values are stored as defaults with the handler detached, so storing
        /// them cannot re-enter this method.
        /// </summary>
        public void SetProgrammableSettings(IPersistentStateDictionary nodes)
        {
            if (nodes.ContainsKey(EfficiencySettings.ExpectedOutput.ToString()))
            {
                _expectedOutput = (double)nodes[EfficiencySettings.ExpectedOutput.ToString()];
                if (nodes.ContainsKey(EfficiencySettings.EnergyMonitorType.ToString()))
                {
                    _expectedPE = (EnergyMonitorType)nodes[EfficiencySettings.EnergyMonitorType.ToString()];
                }
            }
            else
            {
                _settingsChangeRouter.EfficiencySettingsChange -= EfficiencySettingsChange;
                var defaultSettings = GetProgrammableSettings();
                _settingsManager.AddSettings(ProgrammableCalculationNames.EfficiencyCalculationName.ToString(), defaultSettings);
                _settingsChangeRouter.EfficiencySettingsChange += EfficiencySettingsChange;
            }
        }

        /// <summary>
        /// Returns both values, so stored defaults keep the expected output together with its mode.
        /// </summary>
        public IPersistentStateDictionary GetProgrammableSettings()
        {
            var settings = new PersistentStateDictionary();
            settings[EfficiencySettings.ExpectedOutput.ToString()] = _expectedOutput;
            settings[EfficiencySettings.EnergyMonitorType.ToString()] = _expectedPE;
            return settings;
        }
        #endregion
    }
}
